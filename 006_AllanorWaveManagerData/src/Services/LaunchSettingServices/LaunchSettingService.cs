/*
 * Resolves application settings from LaunchSettings.json in the application base directory, which
 * the static constructor loads once into a shared IConfiguration. Each getter reads a JSON value
 * by key. When the matching environment variable is set and non-empty, that JSON value serves as a
 * composite format string and the variable fills its placeholder; otherwise the JSON value is
 * returned as is. Port and SSL getters parse the resolved text and fall back to fixed defaults.
 * The connection-string getter fills seven placeholders, but only when all of its inputs are
 * present.
 */
using Microsoft.Extensions.Configuration;

namespace Allanor.WaveManager.Data.Services.LaunchSettingServices;

public static class LaunchSettingService
{
    /// <summary>
    /// Set by the static constructor before any member of the class is used, and read by every
    /// getter.
    /// </summary>
    private static IConfiguration Configuration;
    /// <summary>
    /// JSON keys, where a colon addresses a nested section, so RabbitMQ:Port reads Port inside the
    /// RabbitMQ object.
    /// </summary>
    public static string CLIENT_ID_KEY = "ClientId";
    public static string CLIENT_KEY_KEY = "ClientKey";
    public static string ENVIRONMENT_KEY = "Environment";
    public static string ENVIRONMENT_TEST_VALUE = "TEST";
    public static string K8S_NAMESPACE_KEY = "K8sNamespace";
    public static string WORKER_SERVICE_TAG_KEY = "WorkerServiceTag";
    public static string DATABASE_ENGINE_KEY = "DataBaseEngine";
    /// <summary>
    /// Format for a per-assembly key: {0} takes the assembly name, giving
    /// LocalInterService:&lt;name&gt;:RemoteUrl.
    /// </summary>
    public static string INTERSERVICE_REMOTE_ENDPOINT_URL_KEY_FORMAT = "LocalInterService:{0}:RemoteUrl";
    public static string RABBITMQ_HOSTNAME_KEY = "RabbitMQ:Hostname";
    public static string RABBITMQ_PORT_KEY = "RabbitMQ:Port";
    public static string RABBITMQ_USERNAME_KEY = "RabbitMQ:Username";
    public static string RABBITMQ_PASSWORD_KEY = "RabbitMQ:Password";
    public static string RABBITMQ_SSL_ENABLED_KEY = "RabbitMQ:SslEnabled";
    public static string SMTP_MAIL_SERVER_KEY = "SmtpSettings:MailServer";
    public static string SMTP_MAIL_PORT_KEY = "SmtpSettings:MailPort";
    public static string SMTP_FROM_EMAIL_KEY = "SmtpSettings:FromEmail";
    public static string SMTP_ACTIVATION_EMAIL_KEY = "SmtpSettings:ActivationEmail";
    public static string SMTP_SENDER_NAME_KEY = "SmtpSettings:SenderName";
    public static string SMTP_PASSWORD_KEY = "SmtpSettings:Password";
    public static string SMTP_SSL_ENABLED_KEY = "SmtpSettings:SslEnabled";
    public static string JWT_ACCESS_SECRET_KEY_KEY = "JwtSettings:AccessSecretKey";
    public static string JWT_REFRESH_SECRET_KEY_KEY = "JwtSettings:RefreshSecretKey";
    public static string MODEL_PHOTOS_FOLDER_URL_KEY = "ModelPhotosFolderUrl";
    /// <summary>
    /// Environment variable names, all carrying the WMAAS_ prefix.
    /// </summary>
    public static string CLIENT_ID_ENV_VARIABLE = "WMAAS_CLIENT_ID";
    public static string CLIENT_KEY_ENV_VARIABLE = "WMAAS_CLIENT_KEY";
    public static string ENVIRONMENT_ENV_VARIABLE = "WMAAS_ENVIRONMENT";
    public static string K8S_NAMESPACE_ENV_VARIABLE = "WMAAS_K8S_NAMESPACE";
    public static string WORKER_SERVICE_TAG_ENV_VARIABLE = "WMAAS_WORKER_SERVICE_TAG";
    public static string DATABASE_ENGINE_ENV_VARIABLE = "WMAAS_DATABASE_ENGINE";
    public static string DATABASE_HOST_ENV_VARIABLE = "WMAAS_DATABASE_HOST";
    public static string DATABASE_PORT_ENV_VARIABLE = "WMAAS_DATABASE_PORT";
    public static string DATABASE_USERNAME_ENV_VARIABLE = "WMAAS_DATABASE_USERNAME";
    public static string DATABASE_PASSWORD_ENV_VARIABLE = "WMAAS_DATABASE_PASSWORD";
    public static string DATABASE_CONNECT_TIMEOUT_ENV_VARIABLE = "WMAAS_DATABASE_CONNECT_TIMEOUT";
    public static string DATABASE_COMMAND_TIMEOUT_ENV_VARIABLE = "WMAAS_DATABASE_COMMAND_TIMEOUT";
    public static string INTERSERVICE_REMOTE_ENDPOINT_URL_ENV_VARIABLE = "WMAAS_INTERSERVICE_REMOTE_ENDPOINT_URL";
    public static string RABBITMQ_HOSTNAME_ENV_VARIABLE = "WMAAS_RABBITMQ_HOSTNAME";
    public static string RABBITMQ_PORT_ENV_VARIABLE = "WMAAS_RABBITMQ_PORT";
    public static string RABBITMQ_USERNAME_ENV_VARIABLE = "WMAAS_RABBITMQ_USERNAME";
    public static string RABBITMQ_PASSWORD_ENV_VARIABLE = "WMAAS_RABBITMQ_PASSWORD";
    public static string RABBITMQ_SSL_ENABLED_ENV_VARIABLE = "WMAAS_RABBITMQ_SSL_ENABLED";
    public static string SMTP_MAIL_SERVER_ENV_VARIABLE = "WMAAS_SMTP_MAIL_SERVER";
    public static string SMTP_MAIL_PORT_ENV_VARIABLE = "WMAAS_SMTP_MAIL_PORT";
    public static string SMTP_SENDER_NAME_ENV_VARIABLE = "WMAAS_SMTP_SENDER_NAME";
    public static string SMTP_FROM_EMAIL_ENV_VARIABLE = "WMAAS_SMTP_FROM_EMAIL";
    public static string SMTP_ACTIVATION_ENV_VARIABLE = "WMAAS_SMTP_ACTIVATION_EMAIL";
    public static string SMTP_PASSWORD_ENV_VARIABLE = "WMAAS_SMTP_PASSWORD";
    public static string SMTP_SSL_ENABLED_ENV_VARIABLE = "WMAAS_SMTP_SSL_ENABLED";
    public static string JWT_ACCESS_SECRET_KEY_ENV_VARIABLE = "WMAAS_JWT_ACCESS_SECRET_KEY";
    public static string JWT_REFRESH_SECRET_KEY_ENV_VARIABLE = "WMAAS_JWT_REFRESH_SECRET_KEY";
    public static string MODEL_PHOTOS_FOLDER_URL_ENV_VARIABLE = "WMAAS_MODEL_PHOTOS_FOLDER_URL";

    static LaunchSettingService()
    {
        // AddJsonFile is not marked optional here, so a missing LaunchSettings.json makes Build
        // throw. That failure surfaces as a TypeInitializationException on first use of the class.
        Configuration = GetLaunchSettingConfiguration();
    }
    
    /*
     * get LaunchSetting.json configuration.
     */
    public static IConfiguration GetLaunchSettingConfiguration()
    {
        // Builds a new configuration on each call, though the class itself calls this only once,
        // from the static constructor. The file is resolved against the application base
        // directory, not the current working directory.
        return new ConfigurationBuilder()
            .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
            .AddJsonFile(@"LaunchSettings.json")
            .Build();
    }

    /*
     * get ClientId value from LaunchSetting.json file or by the environment variable.
     */
    public static string GetClientId()
    {
        // Example: with JSON ClientId "client-{0}" and WMAAS_CLIENT_ID=42, the result is
        // "client-42". Without the variable, the raw "client-{0}" is returned, placeholder
        // included.
        var ClientIdFormat = Configuration[CLIENT_ID_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(CLIENT_ID_ENV_VARIABLE)))
            return ClientIdFormat;

        // A JSON value without a placeholder ignores the variable. A missing JSON key passes null
        // as the format, and string.Format throws ArgumentNullException.
        return string.Format(ClientIdFormat, Environment.GetEnvironmentVariable(CLIENT_ID_ENV_VARIABLE));
    }
    
    /*
    * get ClientKey value from LaunchSetting.json file or by the environment variable.
    */
    public static string GetClientKey()
    {
        // Same rule as GetClientId, applied to the ClientKey entry and WMAAS_CLIENT_KEY.
        var ClientKeyFormat = Configuration[CLIENT_KEY_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(CLIENT_KEY_ENV_VARIABLE)))
            return ClientKeyFormat;

        return string.Format(ClientKeyFormat, Environment.GetEnvironmentVariable(CLIENT_KEY_ENV_VARIABLE));
    }
    
    /*
    * get Environment value from LaunchSetting.json file or by the environment variable.
    */
    public static string GetEnvironment()
    {
        // Returned unformatted when WMAAS_ENVIRONMENT is unset or empty. A null result means the
        // JSON has no Environment entry.
        var environment = Configuration[ENVIRONMENT_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(ENVIRONMENT_ENV_VARIABLE)))
            return environment;

        return string.Format(environment, Environment.GetEnvironmentVariable(ENVIRONMENT_ENV_VARIABLE));
    }
    
    /*
    * Check whether we're in a test environment or not.
    */
    public static bool IsTestEnvironmentEnabled()
    {
        // Ordinal, case-insensitive match, so "test" or "Test" counts, while a null environment
        // never matches.
        return string.Equals(GetEnvironment(), ENVIRONMENT_TEST_VALUE, StringComparison.OrdinalIgnoreCase);
    }
    
    /*
    * get K8sNamespace value from LaunchSetting.json file or by the environment variable.
    */
    public static string GetK8sNamespace()
    {
        // Same format-and-substitute rule, applied to the K8sNamespace entry.
        var K8sNamespaceFormat = Configuration[K8S_NAMESPACE_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(K8S_NAMESPACE_ENV_VARIABLE)))
            return K8sNamespaceFormat;

        return string.Format(K8sNamespaceFormat, Environment.GetEnvironmentVariable(K8S_NAMESPACE_ENV_VARIABLE));
    }
    
    /*
    * get WorkerServiceTag value from LaunchSetting.json file or by the environment variable.
    */
    public static string GetWorkerServiceTag()
    {
        // When the variable is unset or empty the JSON value is returned unformatted, or the
        // default tag when the JSON has none.
        var workerServiceTagFormat = Configuration[WORKER_SERVICE_TAG_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(WORKER_SERVICE_TAG_ENV_VARIABLE)))
            return workerServiceTagFormat ?? "wmaas/worker:latest";

        // With the variable set, a missing JSON entry gets no default: the null format makes
        // string.Format throw.
        return string.Format(workerServiceTagFormat, Environment.GetEnvironmentVariable(WORKER_SERVICE_TAG_ENV_VARIABLE));
    }
    
    /*
    * get database engine from LaunchSetting.json file or by the environment variable.
    */
    public static string GetDatabaseEngine()
    {
        // Same rule for the database engine name, which is returned as text and not checked
        // against any list of engines.
        var dataBaseEngine = Configuration[DATABASE_ENGINE_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DATABASE_ENGINE_ENV_VARIABLE)))
            return dataBaseEngine;

        return string.Format(dataBaseEngine, Environment.GetEnvironmentVariable(DATABASE_ENGINE_ENV_VARIABLE));
    }

    /*
    * get database connection strings from LaunchSetting.json file or by the environment variable.
    */
    public static string GetDatabaseConnectionStrings(string connectionStringsKey, string databaseIdentifier)
    {
        // The caller's key selects which connection string entry is read, so one method serves
        // every database. A missing entry makes this null.
        var databaseConnectionFormat = Configuration[connectionStringsKey];
        // Substitution is all or nothing: if any of the six variables or the identifier is null or
        // empty, the raw format is returned untouched.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DATABASE_HOST_ENV_VARIABLE))
            || string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DATABASE_PORT_ENV_VARIABLE))
            || string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DATABASE_USERNAME_ENV_VARIABLE))
            || string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DATABASE_PASSWORD_ENV_VARIABLE))
            || string.IsNullOrEmpty(databaseIdentifier)
            || string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DATABASE_CONNECT_TIMEOUT_ENV_VARIABLE))
            || string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DATABASE_COMMAND_TIMEOUT_ENV_VARIABLE))
        )
            return databaseConnectionFormat;

        // Placeholders by position: {0} host, {1} port, {2} username, {3} password, {4}
        // databaseIdentifier, {5} connect timeout, {6} command timeout. Example:
        // "Host={0};Port={1};Database={4}" with host db, port 6000 and identifier orders gives
        // "Host=db;Port=6000;Database=orders".
        return string.Format(databaseConnectionFormat,
            Environment.GetEnvironmentVariable(DATABASE_HOST_ENV_VARIABLE),
            Environment.GetEnvironmentVariable(DATABASE_PORT_ENV_VARIABLE),
            Environment.GetEnvironmentVariable(DATABASE_USERNAME_ENV_VARIABLE),
            Environment.GetEnvironmentVariable(DATABASE_PASSWORD_ENV_VARIABLE),
            databaseIdentifier,
            Environment.GetEnvironmentVariable(DATABASE_CONNECT_TIMEOUT_ENV_VARIABLE),
            Environment.GetEnvironmentVariable(DATABASE_COMMAND_TIMEOUT_ENV_VARIABLE)
        );
    }
    
    /*
    * Get interservice remote endpoints from launch setting or environment variables.
    */
    public static string GetInterServiceRemoteEndpointUrl(string assemblyName)
    {
        // Reads only the JSON, with no environment-variable override, and a missing entry gives
        // string.Empty rather than null. Example: assembly name Billing looks up
        // LocalInterService:Billing:RemoteUrl.
        return Configuration[string.Format(INTERSERVICE_REMOTE_ENDPOINT_URL_KEY_FORMAT, assemblyName)] ?? string.Empty;
    }

    /*
    * get rabbitMQ ClientId value from LaunchSetting.json file or by the environment variable.
    */
    public static string GetRabbitMQClientId()
    {
        // Unlike GetClientId, this returns string.Empty when WMAAS_CLIENT_ID is unset or empty,
        // ignoring the JSON value. The JSON entry is used only as the format once the variable is
        // present.
        var ClientIdFormat = Configuration[CLIENT_ID_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(CLIENT_ID_ENV_VARIABLE)))
            return string.Empty;

        return string.Format(ClientIdFormat, Environment.GetEnvironmentVariable(CLIENT_ID_ENV_VARIABLE));
    }

    /*
    * get RabbitMQ hostname from LaunchSetting.json file or by the environment variable.
    */
    public static string GetRabbitMQHostname()
    {
        // Same substitute-or-return-raw rule for the RabbitMQ:Hostname entry.
        var rabbitMQHostnameFormat = Configuration[RABBITMQ_HOSTNAME_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(RABBITMQ_HOSTNAME_ENV_VARIABLE)))
            return rabbitMQHostnameFormat;

        return string.Format(rabbitMQHostnameFormat, Environment.GetEnvironmentVariable(RABBITMQ_HOSTNAME_ENV_VARIABLE));
    }
    
    /*
    * get RabbitMQ port from LaunchSetting.json file or by the environment variable.
    */
    public static int GetRabbitMQPort()
    {
        // The text is resolved first, then parsed. Example: JSON "{0}" with
        // WMAAS_RABBITMQ_PORT=5673 gives 5673. A missing, empty or non-numeric result, including
        // an unfilled "{0}", gives 5672.
        var rabbitMQPort = Configuration[RABBITMQ_PORT_KEY];
        var rabbitMQPortString = "";
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(RABBITMQ_PORT_ENV_VARIABLE)))
            rabbitMQPortString = rabbitMQPort;
        else
            rabbitMQPortString = string.Format(rabbitMQPort, Environment.GetEnvironmentVariable(RABBITMQ_PORT_ENV_VARIABLE));
        
            
        // TryParse returns false on null or bad text instead of throwing, so only string.Format
        // above can raise an exception in this method.
        if (int.TryParse(rabbitMQPortString, out var portValue))
            return portValue;
        else
            return 5672;
    }
    
    /*
    * get RabbitMQ username from LaunchSetting.json file or by the environment variable.
    */
    public static string GetRabbitMQUsername()
    {
        // Same rule for the RabbitMQ:Username entry.
        var rabbitMQUsername = Configuration[RABBITMQ_USERNAME_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(RABBITMQ_USERNAME_ENV_VARIABLE)))
            return rabbitMQUsername;

        return string.Format(rabbitMQUsername, Environment.GetEnvironmentVariable(RABBITMQ_USERNAME_ENV_VARIABLE));
    }
    
    /*
    * get RabbitMQ password from LaunchSetting.json file or by the environment variable.
    */
    public static string GetRabbitMQPassword()
    {
        // Same rule for the RabbitMQ:Password entry, and the value is returned as plain text.
        var rabbitMQPassword = Configuration[RABBITMQ_PASSWORD_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(RABBITMQ_PASSWORD_ENV_VARIABLE)))
            return rabbitMQPassword;

        return string.Format(rabbitMQPassword, Environment.GetEnvironmentVariable(RABBITMQ_PASSWORD_ENV_VARIABLE));
    }
    
    /*
    * get RabbitMQ sslEnabled from LaunchSetting.json file or by the environment variable.
    */
    public static bool GetRabbitMQSslEnabled()
    {
        // bool.TryParse accepts only "true" or "false", ignoring case, so "1", "yes" or a missing
        // value all give false.
        var rabbitMQSslEnabled = Configuration[RABBITMQ_SSL_ENABLED_KEY];
        var rabbitMQSslEnabledString = "";
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(RABBITMQ_SSL_ENABLED_ENV_VARIABLE)))
            rabbitMQSslEnabledString = rabbitMQSslEnabled;
        else
            rabbitMQSslEnabledString = string.Format(rabbitMQSslEnabled, Environment.GetEnvironmentVariable(RABBITMQ_SSL_ENABLED_ENV_VARIABLE));
            
        if (bool.TryParse(rabbitMQSslEnabledString, out var rabbitMQSslEnabledValue))
            return rabbitMQSslEnabledValue;
        else
            return false;
    }
    
    /*
    * get SMTP mail server from LaunchSetting.json file or by the environment variable.
    */
    public static string GetSmtpMailServer()
    {
        // Same rule for the SmtpSettings:MailServer entry.
        var smtpMailServer = Configuration[SMTP_MAIL_SERVER_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(SMTP_MAIL_SERVER_ENV_VARIABLE)))
            return smtpMailServer;

        return string.Format(smtpMailServer, Environment.GetEnvironmentVariable(SMTP_MAIL_SERVER_ENV_VARIABLE));
    }
    
    /*
    * get SMTP mail port from LaunchSetting.json file or by the environment variable.
    */
    public static int GetSmtpMailPort()
    {
        // Parsed like the RabbitMQ port, but a missing or non-numeric value falls back to 587.
        var smtpMailPort = Configuration[SMTP_MAIL_PORT_KEY];
        var smtpMailPortString = "";
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(SMTP_MAIL_PORT_ENV_VARIABLE)))
            smtpMailPortString = smtpMailPort;
        else
            smtpMailPortString = string.Format(smtpMailPort, Environment.GetEnvironmentVariable(SMTP_MAIL_PORT_ENV_VARIABLE));
            
        if (int.TryParse(smtpMailPortString, out var portValue))
            return portValue;
        else
            return 587;
    }
    
    /*
    * get SMTP FromEmail from LaunchSetting.json file or by the environment variable.
    */
    public static string GetSmtpFromEmail()
    {
        // Same rule for the sender address, read from SmtpSettings:FromEmail.
        var gsmtpFromEmail = Configuration[SMTP_FROM_EMAIL_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(SMTP_FROM_EMAIL_ENV_VARIABLE)))
            return gsmtpFromEmail;

        return string.Format(gsmtpFromEmail, Environment.GetEnvironmentVariable(SMTP_FROM_EMAIL_ENV_VARIABLE));
    }
    
    /*
    * get SMTP ActivationEmail from LaunchSetting.json file or by the environment variable.
    */
    public static string GetSmtpActivationEmail()
    {
        // Reads SmtpSettings:ActivationEmail and substitutes WMAAS_SMTP_ACTIVATION_EMAIL, named by
        // SMTP_ACTIVATION_ENV_VARIABLE.
        var smtpSenderAccount = Configuration[SMTP_ACTIVATION_EMAIL_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(SMTP_ACTIVATION_ENV_VARIABLE)))
            return smtpSenderAccount;

        return string.Format(smtpSenderAccount, Environment.GetEnvironmentVariable(SMTP_ACTIVATION_ENV_VARIABLE));
    }
    
    /*
    * get SMTP sender name from LaunchSetting.json file or by the environment variable.
    */
    public static string GetSmtpSenderName()
    {
        // Same rule for the SmtpSettings:SenderName entry.
        var smtpSenderName = Configuration[SMTP_SENDER_NAME_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(SMTP_SENDER_NAME_ENV_VARIABLE)))
            return smtpSenderName;

        return string.Format(smtpSenderName, Environment.GetEnvironmentVariable(SMTP_SENDER_NAME_ENV_VARIABLE));
    }

    /*
    * get SMTP sender password from LaunchSetting.json file or by the environment variable.
    */
    public static string GetSmtpPassword()
    {
        // Same rule for the SmtpSettings:Password entry.
        var smtpSenderPassword = Configuration[SMTP_PASSWORD_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(SMTP_PASSWORD_ENV_VARIABLE)))
            return smtpSenderPassword;

        return string.Format(smtpSenderPassword, Environment.GetEnvironmentVariable(SMTP_PASSWORD_ENV_VARIABLE));
    }
    
    /*
    * get SMTP enabled SSL from LaunchSetting.json file or by the environment variable.
    */
    public static bool GetSmtpSslEnabled()
    {
        // Resolves SmtpSettings:SslEnabled and parses it like the RabbitMQ flag. Only "true" or
        // "false" text counts, and anything else, including a missing entry, gives false.
        var smtpSenderName = Configuration[SMTP_SSL_ENABLED_KEY];
        var smtpSenderNameString = "";
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(SMTP_SSL_ENABLED_ENV_VARIABLE)))
            smtpSenderNameString = smtpSenderName;
        else
            smtpSenderNameString = string.Format(smtpSenderName, Environment.GetEnvironmentVariable(SMTP_SSL_ENABLED_ENV_VARIABLE));
            
        if (bool.TryParse(smtpSenderNameString, out var smtpSenderNameValue))
            return smtpSenderNameValue;
        else
            return false;
    }
    
    /*
    * get JWT access secret key value from LaunchSetting.json file or by the environment variable.
    */
    public static string GetJwtAccessSecretKey()
    {
        // Same rule for the JWT access secret key, whose resolved text is returned with no length
        // or format check.
        var jwtAccessSecretKeyFormat = Configuration[JWT_ACCESS_SECRET_KEY_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(JWT_ACCESS_SECRET_KEY_ENV_VARIABLE)))
            return jwtAccessSecretKeyFormat;

        return string.Format(jwtAccessSecretKeyFormat, Environment.GetEnvironmentVariable(JWT_ACCESS_SECRET_KEY_ENV_VARIABLE));
    }
    
    /*
    * get JWT refresh secret key value from LaunchSetting.json file or by the environment variable.
    */
    public static string GetJwtRefreshSecretKey()
    {
        // Same rule for the refresh key, which is read from its own entry and variable, separate
        // from the access key.
        var jwtRefreshSecretKeyKeyFormat = Configuration[JWT_REFRESH_SECRET_KEY_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(JWT_REFRESH_SECRET_KEY_ENV_VARIABLE)))
            return jwtRefreshSecretKeyKeyFormat;

        return string.Format(jwtRefreshSecretKeyKeyFormat, Environment.GetEnvironmentVariable(JWT_REFRESH_SECRET_KEY_ENV_VARIABLE));
    }

    /*
    * get ModelPhotos url value from LaunchSetting.json file or by the environment variable.
    */
    public static string GetModelPhotosFolderUrl()
    {
        // Same rule for the model photos folder URL, which is returned as text and not validated
        // as a URL.
        var modelPhotosFolderUrlKeyFormat = Configuration[MODEL_PHOTOS_FOLDER_URL_KEY];
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(MODEL_PHOTOS_FOLDER_URL_ENV_VARIABLE)))
            return modelPhotosFolderUrlKeyFormat;

        return string.Format(modelPhotosFolderUrlKeyFormat, Environment.GetEnvironmentVariable(MODEL_PHOTOS_FOLDER_URL_ENV_VARIABLE));
    }
}
