/*
 * Uploads string content to S3 as a JSON object through one lazily built static client. UploadToS3
 * builds the client on first use, starts an asynchronous put, and returns at once. The outcome is
 * only reported through ArborDebug from a continuation, so callers get no result or error back.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Transfer;
using Newtonsoft.Json;

public class ArborAWS
{
    /// <summary>
    /// Shared by every upload. It is null until InitializeIfNecessary runs and is then reused for
    /// the rest of the process.
    /// </summary>
    static Amazon.S3.IAmazonS3 s3_client;

    /// <summary>
    /// The early return makes repeat calls cheap. The client is built once, from whatever
    /// environment values are present at that first call.
    /// </summary>
    static void InitializeIfNecessary()
    {
        if (s3_client != null)
        {
            return;
        }

        // No credentials in the source: from AWS_ACCESS_KEY_ID / AWS_SECRET_ACCESS_KEY when set, else unsigned requests.
        string key_id = System.Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID");
        string secret = System.Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY");
        // Requests are signed only when both variables are non-empty. If either one is missing or
        // empty, anonymous credentials are used instead.
        Amazon.Runtime.AWSCredentials credentials = string.IsNullOrEmpty(key_id) || string.IsNullOrEmpty(secret)
            ? new Amazon.Runtime.AnonymousAWSCredentials()
            : new Amazon.Runtime.BasicAWSCredentials(key_id, secret);

        // ForcePathStyle puts the bucket name in the URL path instead of the host name.
        // AuthenticationRegion fixes the region used for request signing.
        AmazonS3Config config = new AmazonS3Config
        {
            ForcePathStyle = true,
            AuthenticationRegion = "us-east-1",
        };
        s3_client = new AmazonS3Client(credentials, config);
    }

    public static void UploadToS3(string content, string bucket_name, string key_name)
    {
        InitializeIfNecessary();

        Amazon.S3.Model.PutObjectRequest request = new Amazon.S3.Model.PutObjectRequest
        {
            BucketName = bucket_name,
            Key = key_name,
            ContentBody = content,
            ContentType = "application/json",
        };

        // Not awaited: the method returns before the upload finishes, and the continuation runs
        // later to log the outcome.
        s3_client.PutObjectAsync(request).ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                // GetBaseException unwraps the task's AggregateException so the log shows the
                // innermost cause.
                ArborDebug.LogError("[ArborAWS.UploadToS3] Failed to upload [" + bucket_name + "/" + key_name + "] " + task.Exception.GetBaseException().Message);
            }
            else
            {
                // content.Length counts UTF-16 characters, not uploaded bytes.
                ArborDebug.Log("[ArborAWS.UploadToS3] Uploaded [" + bucket_name + "/" + key_name + "] (" + content.Length + " chars) status [" + (int)task.Result.HttpStatusCode + "]");
            }
        });
    }
}
