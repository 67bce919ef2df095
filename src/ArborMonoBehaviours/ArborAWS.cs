using Amazon;
using Amazon.S3;
using Amazon.S3.Transfer;
using Newtonsoft.Json;

public class ArborAWS
{
    static Amazon.S3.IAmazonS3 s3_client;

    static void InitializeIfNecessary()
    {
        
    }

    public static void UploadToS3(string content, string bucket_name, string key_name)
    {
        
    }
}
