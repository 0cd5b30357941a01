namespace Allanor.WaveManager.Data.Operational.Contexts;

public class ApplicationContext
{
    /// <summary>
    /// Used to store the web application hostname:port (the one that the browser uses to access the service).
    /// This information is required by the worker service to generate the correct URL for binaries management tasks.
    /// </summary>
    public string RequestHost { get; set; }


    /// <summary>
    /// Used to store the web application scheme (http or https).
    /// This information is required by the worker service to generate the correct URL for binaries management tasks.
    /// </summary>
    public string RequestScheme { get; set; }


    /// <summary>
    /// Name of the MQTT client
    /// </summary>
    public string AssociatedClientId { get; set; }


    /// <summary>
    /// Network interface (ip:port) associated to the worker service
    /// This defines where the client must connect to receive local products
    /// </summary>
    public string AssociatedWorkerServiceEndpoint { get; set; }


    /// <summary>
    /// Full URL of the worker service endpoint, 
    /// This property is only waiting in the context of the associated worker
    /// </summary>
    public string AssociatedWorkerServiceEndpointUrl
    {
        get
        {
            // Note: Adding the protocol if the associated endpoint does not contain it.
            if (AssociatedWorkerServiceEndpoint.StartsWith("http://"))
                return AssociatedWorkerServiceEndpoint;


            return "http://" + AssociatedWorkerServiceEndpoint;
        }
    }

    /// <summary>
    /// Reconstruct API scheme://host for HTTP/ CORS validation.
    /// </summary>
    public string RequestOrigin
    {
        get
        {
            return RequestScheme + "://" + RequestHost;
        }
    }
}
