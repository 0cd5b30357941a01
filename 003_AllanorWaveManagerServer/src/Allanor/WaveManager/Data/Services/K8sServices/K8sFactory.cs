/*
 * Builds the Kubernetes objects that run one worker per client: a config map holding the client
 * id, a ClusterIP service and a single-replica deployment. All three are named from the client id
 * with the same prefix-and-suffix scheme. The service finds the deployment's pods only through the
 * label pod=<pod name>, which both build from the same client id. The container takes its
 * environment from the shared config map and the per-client one, so Kubernetes cannot start the
 * pod until both exist in the namespace.
 */
using k8s.Models;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;


namespace Allanor.WaveManager.Data.Services.K8sServices;


public static class K8sFactory
{
    
    /// <summary>
    /// Names of objects that are not built here but that every deployment references: the shared
    /// config map loaded into each container's environment, and the service account the pods run
    /// as.
    /// </summary>
    public static string WMAAS_SHARED_CONFIG_MAP_NAME = "wmaas-shared-configuration";
    public static string WMAAS_SERVICE_ACCOUNT_NAME = "wmaas-service-account";
	/// <summary>
	/// Port the worker container listens on. The deployment declares it as the container port, and
	/// the service forwards its port 80 to it.
	/// </summary>
	public static int WMAAS_WORKER_SERVICE_LISTENING_PORT = 6000;

    
    /// <summary>
    /// Every name is "wmaas-" + clientId + a kind suffix, e.g. clientId acme gives
    /// wmaas-acme-configuration here and wmaas-acme-service on the next line. Kubernetes accepts
    /// only lowercase letters, digits and hyphens in these names, so clientId must keep to them as
    /// well.
    /// </summary>
    public static string GetFormattedK8sConfigMapName(string clientId) => "wmaas-" + clientId + "-configuration";
    public static string GetFormattedK8sServiceName(string clientId) => "wmaas-" + clientId + "-service";
    public static string GetFormattedK8sDeploymentName(string clientId) => "wmaas-" + clientId + "-deployment";
    public static string GetFormattedK8sVerticalPodAutoscalerName(string clientId) => "wmaas-" + clientId + "-vpa";
    public static string GetFormattedK8sHttpPortName(string clientId) => "wmaas-" + clientId + "-http-port";
    public static string GetFormattedK8sPodName(string clientId) => "wmaas-" + clientId + "-pod";
    public static string GetFormattedK8sContainerName(string clientId) => "wmaas-" + clientId + "-container";
    
    
    
    /// <summary>
    /// Per-client config map with a single entry, keyed by LaunchSettingService's client id
    /// variable name and holding clientId. The deployment loads it with EnvFrom, so the container
    /// sees its own client id as an environment variable.
    /// </summary>
    public static V1ConfigMap BuildAndGetK8sConfigMap(string clientId, string k8sNamespace)
    {
        return new()
        {
            Metadata = new V1ObjectMeta()
            {
                Name = GetFormattedK8sConfigMapName(clientId),
                NamespaceProperty = k8sNamespace,
            },
            Data = new Dictionary<string, string>()
                   {
                       {LaunchSettingService.CLIENT_ID_ENV_VARIABLE,clientId}
                   },
        };
    }
    
    
    public static V1Service BuildAndGetK8sService(string clientId, string k8sNamespace)
    {
        return new V1Service
        {
            ApiVersion = "v1",
            Kind = "Service",
            Metadata = new V1ObjectMeta
            {
                Name = GetFormattedK8sServiceName(clientId),
                NamespaceProperty = k8sNamespace
            },
            Spec = new V1ServiceSpec
            {
                Selector = new Dictionary<string, string>
                           {
                               {"pod", GetFormattedK8sPodName(clientId)}
                           },
                Ports = new List<V1ServicePort>()
                        {
                            new()
                            {
                                // Traffic to port 80 of the service's cluster-internal address
                                // goes to port 6000 of the pod labelled pod=wmaas-<clientId>-pod.
                                // ClusterIP makes the service reachable only from inside the
                                // cluster.
                                Protocol = "TCP",
                                Name = GetFormattedK8sHttpPortName(clientId),
                                Port = 80,
                                TargetPort = WMAAS_WORKER_SERVICE_LISTENING_PORT
                            },
                        },
                Type = "ClusterIP"
            }
        };
    }

    
    /// <summary>
    /// workerServiceTag is used whole as the container image reference. Replicas is 1, so one
    /// worker pod is kept per client. The selector's MatchLabels must equal the template labels, or
    /// the API server rejects the deployment.
    /// </summary>
    public static V1Deployment BuildAndGetK8sDeployment(string clientId, string k8sNamespace, string workerServiceTag)
    {
        return new V1Deployment()
        {
            Metadata = new V1ObjectMeta()
            {
                Name = GetFormattedK8sDeploymentName(clientId),
                NamespaceProperty = k8sNamespace,
            },
            Spec = new V1DeploymentSpec()
            {
                Replicas = 1,
                Selector = new V1LabelSelector()
                {
                    MatchLabels = new Dictionary<string, string>() { { "pod", GetFormattedK8sPodName(clientId) } },
                },
                Template = new()
                {
                    Metadata = new V1ObjectMeta() { Labels = new Dictionary<string, string>() { { "pod", GetFormattedK8sPodName(clientId) } }, },
                    Spec = new V1PodSpec()
                    {
                        ServiceAccountName = WMAAS_SERVICE_ACCOUNT_NAME,
                        Containers = new List<V1Container>()
                        {
                            new V1Container()
                            {
                                // ImagePullPolicy Always pulls the image again at every pod start,
                                // so a tag that now points elsewhere is picked up on restart. The
                                // container reserves 100m CPU and 200Mi memory, may use up to one
                                // core, and is killed if it passes 3Gi of memory.
                                Name = GetFormattedK8sContainerName(clientId),
                                Image = workerServiceTag,
                                Ports = new List<V1ContainerPort>() { new() { ContainerPort = WMAAS_WORKER_SERVICE_LISTENING_PORT } },
                                ImagePullPolicy = "Always",
                                Resources = new()
                                {
                                    Requests = new Dictionary<string, ResourceQuantity>()
                                               {
                                                   {"cpu", new ResourceQuantity("100m")},
                                                   {"memory", new ResourceQuantity("200Mi")},
                                               },
                                    Limits = new Dictionary<string, ResourceQuantity>()
                                             {
                                                 {"cpu", new ResourceQuantity("1000m")},
                                                 {"memory", new ResourceQuantity("3Gi")},
                                             },
                                },
                                EnvFrom = new List<V1EnvFromSource>()
                                          {
                                              new()
                                              {
                                                  // When a key appears in both config maps, Kubernetes
                                                  // keeps the value from the later source, so
                                                  // per-client entries override shared ones with the
                                                  // same name.
                                                  ConfigMapRef = new V1ConfigMapEnvSource()
                                                  {
                                                      Name = WMAAS_SHARED_CONFIG_MAP_NAME,
                                                  },
                                              },
                                              new()
                                              {
                                                  ConfigMapRef = new V1ConfigMapEnvSource()
                                                  {
                                                      Name = GetFormattedK8sConfigMapName(clientId),
                                                  },
                                              },
                                          }
                            }
                        }
                    }
                },
            }
        };
    }
    
}
