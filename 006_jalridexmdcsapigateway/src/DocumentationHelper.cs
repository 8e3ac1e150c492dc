/*
 * Holds the fixed text for the gateway's API documentation. It has short titles and longer
 * descriptions, grouped by area such as audit logs, pools, files, processing, scans, settings,
 * licensing, storages, users and logging. Two methods return the long introduction and the
 * authentication guide. Every value is a compile-time constant or a literal returned unchanged, so
 * there is no state and no required call order. The longer texts are verbatim strings written in
 * Markdown, so their line breaks, indentation and trailing double spaces are part of how they
 * render.
 */
using JetBrains.Annotations;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// The JetBrains annotation stops the code analyzer from flagging this class as unused.
    /// </summary>
    [UsedImplicitly]
    internal static class DocumentationHelper
    {
        /// <summary>
        /// This marker text stands apart from the titles; the deprecated scan titles further down
        /// put a "(Deprecated)" prefix in their own text instead, so changing this value does not
        /// change those titles.
        /// </summary>
        public const string DeprecatedTag = "Deprecated, soon to be removed";

        // AuditLog
        public const string EnumerateAuditLogsTitle = "Fetch audit logs";

        // CorePool
        public const string EnumerateCorePoolsTitle = "Fetch MetaDefender Core Pools";
        /// <summary>
        /// Const values are copied into each place that uses them at compile time, so edited text
        /// takes effect only when the referencing code is rebuilt; because the class is internal,
        /// that code is in the same assembly.
        /// </summary>
        public const string AddCorePoolTitle = "Add a new MetaDefender Core Pool";
        public const string UpdateCorePoolTitle = "Update an existing MetaDefender Core Pool";
        public const string DeleteCorePoolTitle = "Delete MetaDefender Core Pool";

        // EncryptedFile
        public const string RevertEncryptedFileTitle = "Revert encrypted file";

        // File
        public const string EnumerateFilesTitle = "Enumerate scanned files";

        // Process
        public const string GetProcessFileDescription = @"These APIs allow your application to process (scan) individual file(s) from one of your storage units. The suggested application logic is as follows:
  1. Indicate one or more files that you wish to process by calling one of the /api/file/process/<storage> endpoints.
  2. You will get back a file ID for further querying.
  3. Because this operation can take a long time, poll for results by calling /api/file/<id> where the <id> is the ID received at step 2.
  4. When the progress information in the result has reached 100, the file was successfully processed. You can inspect the response for detailed analysis information such as multi-scanning results.
";

        /// <summary>
        /// Each storage type below has a Title/Description pair; the descriptions share one
        /// template and differ only in the storage named and any note added at the end.
        /// </summary>
        public const string GetProcessAmazonS3Title = "Process one or more files from Amazon S3 / S3 Compatible storage units";
        /// <summary>
        /// This is a regular string literal with no line breaks, unlike the verbatim descriptions,
        /// so it renders as a single paragraph.
        /// </summary>
        public const string GetProcessAmazonS3Description = "Download individual files from a storage for processing with MetaDefender Core technologies. For example, a third-party application detects newly uploaded files to an Amazon S3 storage and sends them to MetaDefender for Secure Storage via AWS Lambda.";

        public const string GetProcessOneDriveTitle = "Process one or more files from OneDrive";
        public const string GetProcessOneDriveDescription = "Download individual files from a storage for processing with MetaDefender Core technologies. For example, a third-party application detects newly uploaded files to OneDrive and sends them to MetaDefender for Secure Storage.";

        public const string GetProcessBoxTitle = "Process one or more files from Box";
        /// <summary>
        /// In this verbatim text the two spaces at the end of some lines are Markdown hard line
        /// breaks, blank lines separate paragraphs, "**Note**" is bold, and lines starting with "-
        /// " form a bullet list; re-indenting or trimming trailing whitespace changes the rendered
        /// output.
        /// </summary>
        public const string GetProcessBoxDescription = @"Download individual files from a storage for processing with MetaDefender technologies. For example, a third-party application detects newly uploaded files to Box and sends them to MetaDefender for Secure Storage.  

**Note**: A newly added or modified file is not immediately available for processing. It may take up to 10 minutes for it to be fully indexed and ready to be searched.  

Finding and processing the specified file depends on the Box storage configuration. The variants are the following:
- If no user or group is configured on Box storage the processing is done by both group or user. If both are added the default processing will be by group
- If user is configured on Box storage, processing cannot be configured with user or group on process a file, it will automatically search on the user configured
- If group is configured on Box storage, processing cannot be configured with user or group on process a file, it will automatically search on the group configured
";

        /// <summary>
        /// One title and description cover three storage kinds, matching the SMB Add and Update
        /// storage titles further down, which name the same three.
        /// </summary>
        public const string GetProcessSmbTitle = "Process one or more files from Dell EMC Isilon / Azure Files / SMB compatible storage units";
        public const string GetProcessSmbDescription = "Download individual files from storage for processing with MetaDefender Core technologies. For example, a third-party application detects newly uploaded files to Dell Isilon storage and sends them to MetaDefender for Secure Storage.";

        public const string GetProcessAzureBlobTitle = "Process one or more files from Azure Blob storage units";
        /// <summary>
        /// The blank line puts the note in its own paragraph after the main sentence; the literal
        /// ends with a newline before the closing quote.
        /// </summary>
        public const string GetProcessAzureBlobDescription = @"Download individual files from storage for processing with MetaDefender Core technologies. For example, a third-party application detects newly uploaded files to Azure Blob storage and sends them to MetaDefender for Secure Storage.

**Note**: The archived blobs could not be processed.
";

        /// <summary>
        /// This pairs with the processing descriptions above; the description explains that results
        /// are requested repeatedly until processingState and progress show the analysis is
        /// complete.
        /// </summary>
        public const string GetProcessResultsTitle = "Fetch processing results for a file";
        /// <summary>
        /// In rendered Markdown the run of spaces after the first sentence collapses to one, while
        /// the two spaces before the line break force a hard break.
        /// </summary>
        public const string GetProcessResultsDescription = @"File processing is done asynchronously and each analysis request is tracked by a file ID.   Because processing a file is a potentially time-consuming operation, scheduling a file for processing and retrieving the results needs to be done using two separate API calls.  

This request needs to be made multiple times until the analysis is complete. Analysis completion can be tracked using the processingState and the progress values from the response..
";

        // MetaDefenderCore
        public const string EnumerateMetaDefenderCoreServersTitle = "Fetch MetaDefender Core servers";
        /// <summary>
        /// Code refers to each constant's name, not its text, so the text can be reworded freely,
        /// but renaming a constant means updating every reference to it.
        /// </summary>
        public const string GetMetaDefenderCoreServerByIdTitle = "Get MetaDefender Core server by ID";
        public const string AddMetaDefenderCoreServerTitle = "Add a new MetaDefender Core Server";
        public const string DeleteMetaDefenderCoreServerByIdTitle = "Delete MetaDefender Core server";
        public const string UpdateMetaDefenderCoreServerTitle = "Update MetaDefender Core server";

        // Onboarding
        public const string GetOnboardingConfigTitle = "Fetch onboarding configuration";
        public const string FinishOnboardingTitle = "Finish onboarding";

        // Scan
        public const string GetScansReportTitle = "Get scans report";
        public const string StartNewScanTitle = "Start a scan";
        /// <summary>
        /// The deprecated marker is written into the title here rather than taken from
        /// DeprecatedTag, so the two ways of marking deprecation are edited separately.
        /// </summary>
        public const string GetActiveScanByFileIdTitle = "(Deprecated) Get an active scan by scan ID and file ID";
        public const string StopScanTitle = "Stop a scan";
        public const string GetNextScheduledScanTitle = "Get next scheduled scan";
        public const string GetRealTimeProcessingScanTitle = "(Deprecated) Get Real-Time scan";
        public const string GetScanByIdTitle = "Get scan by ID";
        public const string GetScanByIdWithSequenceTitle = "Get scan by ID with information regarding the previous and next scan";
        public const string DeleteScansByIdTitle = "Delete scans";
        public const string GetLastCompletedScanTitle = "(Deprecated) Fetch last completed scan";

        // SecurityChecklist
        public const string GetSecurityChecklistTitle = "Fetch storage security checklist";
        public const string GetSecurityChecklistInfoTitle = "Fetch security checklist details";
        public const string UpdateSecurityChecklistItemTitle = "Update security checklist item";
        public const string VerifySecurityChecklistTitle = "Verify the security checklist for storage";
        public const string UpdateSecurityChecklistActivationTitle = "Enable/Disable the security checklist";
        public const string EnableAllSecurityChecklistItemsTitle = "Enable all security checklist items";

        // Settings
        public const string UpdateEmailNotificationsConfigTitle = "Update email notifications configuration";
        public const string UpdateSmtpConfigTitle = "Update SMTP configuration";
        public const string GetSmtpConfigTitle = "Fetch SMTP configuration";
        public const string GetEmailNotificationsConfigTitle = "Get email notifications configuration";

        // License
        public const string ActivateLicenseOnlineTitle = "Online license activation";
        /// <summary>
        /// Unlike its neighbours, this name has no Title suffix, and neither do several below, such
        /// as RefreshUserToken, UpdateExternalLoggerEnabled and the syslog and script entries;
        /// references must use these exact names.
        /// </summary>
        public const string ActivateLicenseOffline = "Offline license activation";
        public const string GetLicenseTitle = "Get license details";
        public const string DeactivateLicenseTitle = "Deactivate license";

        //Retention
        public const string UpdateRetentionsConfigTitle = "Update retention configuration";
        public const string GetRetentionConfigTitle = "Fetch retention configuration";
        // Storage
        public const string EnumerateStoragesTitle = "Fetch all storages";
        public const string GetStorageByIdTitle = "Fetch storage by ID";
        public const string EnumerateStorageUsersTitle = "Fetch storage users";
        public const string EnumerateStorageLocationsTitle = "Fetch storage locations";

        public const string AddAmazonS3StorageTitle = "Add an Amazon S3 storage";
        public const string UpdateAmazonS3StorageTitle = "Update an Amazon S3 storage";

        public const string AddOneDriveStorageTitle = "Add an One Drive storage";
        public const string UpdateOneDriveStorageTitle = "Update an One Drive storage";

        public const string AddBoxStorageTitle = "Add a Box storage";
        public const string UpdateBoxStorageTitle = "Update a Box storage";

        /// <summary>
        /// Keep these Add and Update titles in step with the SMB processing title above, which
        /// lists the same three storage kinds.
        /// </summary>
        public const string AddSmbStorageTitle = "Add Dell Isilon/SMB Compatibile/Azure Files storage";
        public const string UpdateSmbStorageTitle = "Update a Dell Isilon/SMB Compatibile/Azure Files storage";

        public const string AddAzureBlobStorageTitle = "Add an Azure Blob storage";
        public const string UpdateAzureBlobStorageTitle = "Update an Azure Blob storage";

        public const string UpdateScanConfigTitle = "Update scan configuration";
        public const string AddScanScheduleTitle = "Add a scan schedule";
        public const string UpdateScanScheduleTitle = "Update a scan schedule";
        public const string EnumerateScanSchedulesTitle = "Fetch scan schedules";
        public const string DeleteStorageTitle = "Delete a storage";
        public const string DeleteScanSchedulesTitle = "Delete scan schedules";

        public const string RetrieveUserNameFromStorageTitle = "Retrieve storage user name";
        public const string RetrieveLocationNameFromStorageTitle = "Retrieve storage location";

        // User
        public const string EnumerateActiveUsersTitle = "Fetch active users";
        public const string RegisterUserTitle = "Register a user";
        public const string CreateUserTitle = "Create a user";
        public const string AuthenticateTitle = "Authenticate with a username and password";
        /// <summary>
        /// This single-line verbatim string states the token lifetime in prose, so that figure must
        /// be kept consistent by hand with the hour-long lifetime given in GetApiDescription and
        /// GetAuthenticationDescription.
        /// </summary>
        public const string AuthenticateDescription = @"Authenticate with a username and password to obtain a JWT token,Most of the APIs require authentication in the form of providing a JWT token. Call this API in order to receive a token but please note that it's only valid for an hour so it should be periodically refreshed.";
        public const string RefreshUserToken = "Refresh user token";
        public const string LogoutTitle = "Logout";
        public const string UpdateUserRoleTitle = "Update user role";
        public const string EnumerateUsersTitle = "Fetch users";
        public const string DeleteUserTitle = "Delete a user";
        public const string UpdateUserTitle = "Update a user";
        public const string RequestResetPasswordTitle = "Request password reset";
        public const string UpdateUserPasswordTitle = "Reset user password";

        // SIEM logging
        public const string EnumerateExternalLoggersTitle = "Retrieve external loggers";
        public const string UpdateExternalLoggerEnabled = "Update external logger state";

        // Syslog
        public const string AddSyslogConfiguration = "Add a new Syslog server configuration";
        public const string UpdateSyslogConfiguration = "Update a Syslog server configuration";
        public const string DeleteExternalLoggerConfiguration = "Delete external logger";

        // Terraform
        public const string GenerateEventBridgeTerraformScript = "Generate EventBridge Terraform Script";
        public const string RunEventBridgeTerraformScript = "Run EventBridge Terraform Script";
        public const string GetTerraformScriptByStorageId = "Get Terraform script by storage ID";

        /// <summary>
        /// Returns the top-level API introduction as one Markdown string; it takes no inputs and
        /// returns the same literal text on every call.
        /// </summary>
        public static string GetApiDescription()
        {
            // The "##" heading lines and the indented "  - " bullets depend on the exact leading
            // spaces and line breaks in this verbatim literal, and the bold spans mark sample
            // endpoint paths.
            var description = @"This section of the user guide describes how you can programmatically
interact with the MetaDefender for Secure Storage REST API. Below are some
common tasks that can be done using the available REST APIs:
  - Authenticate to obtain a JSON Web Token(JWT)
  - Start or stop a process(scan)
  - Add / remove storage units
  - Process(scan) a single file from a storage unit
  
## About this REST API
  
The exposed endpoint is located by default at **http(s)://md-storage-server/api/** (for example, the authentication endpoint is available at **http(s)://md-storage-server/api/user/authenticate**). All requests are handled by the NGINX web server before being proxied to the backend API Gateway service.  
  
All endpoints perform authentication and authorization checks. For these checks to succeed, a valid token should be presented in the Authorization header in the form of Bearer<JWT token>.  
  
Please note that all issued tokens have a timestamp and signature associated in order to prevent long-term usage without re - authentication.The lifespan of the token is currently set to 60 minutes, meaning you will have to request a new token before it expires in order to avoid error responses.
## Useful links  
  
  - https://swagger.io/tools/swagger-ui/
";
            return description;
        }

        /// <summary>
        /// Returns the authentication guide: a Markdown table comparing short-lived and long-lived
        /// integrations, followed by a step list for each and a section of general notes.
        /// </summary>
        public static string GetAuthenticationDescription()
        {
            // Table rows whose first cell is empty ("||") continue the scenario named in the row
            // above, so the pipes and the header separator row must stay intact for the table to
            // render; lines starting with ">" render as quotes nested under the preceding bullet.
            var description = @"As mentioned earlier, all endpoints perform authentication and authorization checks. In order for these checks to succeed, a valid token should be presented in the Authorization header in the form of  Bearer <JWT>.
### Suggested application logic

  If you plan to integrate MetaDefender for Secure Storage in your custom application or workflow, please consider the following scenarios for successfully making REST API requests:
  
  | Scenario | Possible use cases |
  |----------|--------------------|
  |Short-lived integration|You are building or enhancing an application that requires sporadic or on-demand access to MetaDefender for Secure Storage REST APIs.|
  ||The application is not expected to make more than a few REST API calls per hour.|
  ||The application does not need to preserve a session.|
  |Long-lived integration|You are building or enhancing an application that requires continuous, uninterrupted, or hard to predict access to MetaDefender for Secure Storage REST APIs.|
  ||Requests are being triggered based on external factors and your application should maintain connectivity with MetaDefender for Secure Storage REST API.|
  ||Session preserving is necessary and authentication should happen without user-interaction.|
  ||Your application will make a significant number of REST API requests and you need increased performance.|
    
### Short-lived integration

  - Obtain a signed accessToken by calling /api/authenticate API
  
  - Use this token to call your desired REST API by providing it in the Authorization header
  
  - Expire the token by calling /api/user/logout
  
  - Repeat steps 1-3 the next time your application needs to call a REST API

### Long-lived integration

  - Obtain a signed token by calling /api/authenticate API
  
  - Securely save the received accessToken and the refreshToken
  
  - Use the accessToken to call your desired REST API by providing it in the Authorization header
  
  - Add an exception handler in case you receive a 401 Unauthorized response because the JWT has expired call /api/user/refreshToken to obtain a new accessToken by providing the saved refreshToken.
      >a) the accessToken expires after an hour of creation; the expiry time is represented in UTC format by the accessTokenExpiryTime value.  
      >b) the refreshToken expires after an hour of creation; the expiry time is represented in UTC format by the refreshTokenExpiryTime value.   
      >c) if the refreshToken has expired as well, obtain a signed token by calling /api/authenticate API  
  - Use the newly issued accessToken to call your desired REST API by providing it in the Authorization header


### General considerations

  The access token expiration date cannot be extended. By default, the
  access token is valid for an hour after calling /api/authenticate API to
  obtain it.The refresh token is also valid for an hour but can be
  extended by calling /api/user/refreshToken and it is also automatically
  extended with an hour with each non-GET request.


  A refresh token is used to request a new access token when the current
  one expires without requiring re-authentication using a username and
  password.


  The refresh token is used to forcibly expire any previously issued JWT
  when the refresh token expires or is removed by calling
  /api/user/logout.


  A 3rd party application that needs persistent connectivity with
  MetaDefender for Secure Storage should implement a timeout mechanism to
  ensure that the refresh token is renewed before it expires by calling
  /api/user/refreshToken whenever the JWT (access token) is expired but
  before the refresh token expires as well.
  
  ---
";
            // The text ends with a horizontal rule ("---"), which separates this section from
            // whatever follows it when rendered.
            return description;
        }
    }
}
