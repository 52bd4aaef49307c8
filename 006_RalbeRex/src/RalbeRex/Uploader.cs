/*
 * Runs one upload job for a CloudBridge: reads a metadata XML file for the video path and a
 * resource directory, copies that directory to S3 under the video key's folder, sends the video as
 * a multipart upload in 5 MB parts, then posts a confirm request through the bridge's REST client.
 * Progress and outcome go to one callback as success, percent and message: values below 100 while
 * parts transfer, 100 with m_Url on success, false with 1 or 99 on failure. Bucket, key,
 * credentials, date, confirm resource, client, uploading flag and result URL all live on the
 * shared CloudBridge.
 */
using System;
using System.IO;
using System.Xml;
using RestSharp;
using System.Net;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using System.Diagnostics;
using System.Collections.Generic;
using System.Web;
using System.Threading;


namespace RalbeRex
{
    /// <summary>
    /// The constructor only stores its arguments; DoUpload does all the work and blocks until the
    /// confirm reply arrives.
    /// </summary>
    public class UploadThread
    {
        private CloudBridge m_cloud;
        private string m_meta;
        private string m_user;
        private string m_pass;
        private UploadPerm m_perm;
        private int nTotalParts;
        /// <summary>
        /// nTotalParts is set once the file size is known and nPartsComplete counts parts whose
        /// progress reached 100; both feed the progress handler.
        /// </summary>
        private int nPartsComplete;


        private UploadCallbackType spCallback = null;
        /// <summary>
        /// Caller-supplied lock held around the confirm request, serializing use of
        /// m_cloud.m_client with other code holding the same object.
        /// </summary>
        private object m_lock;

        public UploadThread(string meta, CloudBridge cloud, string user, string pass, UploadCallbackType cb, UploadPerm perm, object sharedLock)
        {
            m_cloud = cloud;
            m_meta = meta;
            m_user = user;
            m_pass = pass;
            m_perm = perm;
            spCallback = cb;
            m_lock = sharedLock;
        }

        /// <summary>
        /// Turns one part's percentage into an overall figure with integer division: with 4 parts,
        /// 1 complete and the current at 50, 100/4 = 25 plus 50/4 = 12 gives 37. The count advances
        /// when a part reports 100, raising the base for the next part. An overall 100 is never
        /// sent from here, leaving it to the confirm step.
        /// </summary>
        private void uploadRequest_UploadPartProgressEvent(object sender, Amazon.Runtime.StreamTransferProgressArgs e)
        {
            int PartProgress = e.PercentDone; // Current part progress
            int Progress = ((nPartsComplete * 100) / nTotalParts) + (PartProgress / nTotalParts); // Total progress

            m_cloud.logger?.Invoke("debug", "Upload Part Progress: " + PartProgress + "/100. Total Progress: " + Progress );

            if (PartProgress == 100)
                nPartsComplete++;

            if(Progress<100)
                spCallback( true, Progress, null);
        }

        /// <summary>
        /// Steps run in a fixed order: metadata, resources, video parts, confirmation. A metadata
        /// or video failure reports through the callback and returns, while an S3 error on
        /// resources is only logged.
        /// </summary>
        public void DoUpload()
        {
            try
            {

                m_cloud.logger?.Invoke( "debug", "DoUpload() call" );
                XmlDocument meta = new XmlDocument();
                meta.XmlResolver = null;
                try
                {
                    m_cloud.logger?.Invoke( "debug", "DoUpload() loading metadata " + m_meta );
                    // A missing file is only logged; the document stays empty, and the
                    // OUTPUT_FILENAME check below then reports the failure.
                    meta.Load(m_meta);
                }
                catch (FileNotFoundException)
                {
                    m_cloud.logger?.Invoke( "error", "DoUpload() Could not find metadata " + m_meta + "!" );
                }
                catch (XmlException e)
                {
                    m_cloud.logger?.Invoke( "error", "DoMetadata() Could not parse metadata " + m_meta + " error: " + e.Message  );
                    spCallback( false, 1, "Error parsing metadata file!" );
                    return;
                }

                XmlNodeList outputFilenameNode = meta.GetElementsByTagName("OUTPUT_FILENAME");
                XmlNodeList resourceDirNode = meta.GetElementsByTagName("Resources");
                // Progress 1 marks failures found before any transfer; later failures use 99.
                if (outputFilenameNode.Count == 0)
                {
                    m_cloud.logger?.Invoke( "error", "DoUpload() video file is missing!" );
                    spCallback(false, 1, "OUTPUT_FILENAME missing.");
                    return;
                }

                string VideoFile = outputFilenameNode.Item(0).InnerText;
                // Takes the second attribute, by position, of the first Resources element; an
                // empty value skips the resource upload, any other is made absolute against the
                // current directory. Without a Resources element this line throws and the outer
                // catch reports it.
                string ResourceDir = resourceDirNode.Item(0).Attributes[1].InnerText;
                if(!ResourceDir.Equals(""))
                {
                    ResourceDir = Path.GetFullPath(ResourceDir);
                }

                m_cloud.logger?.Invoke( "debug", "DoUpload() video: " + VideoFile + " resDir: " + ResourceDir );
                IAmazonS3 s3Client = new AmazonS3Client(m_cloud.m_accessKeyID, m_cloud.m_secretAccessKey);
                if (ResourceDir != "")
                {
                    try
                    {
                        TransferUtility transferUtility = new TransferUtility(s3Client);
                        TransferUtilityUploadDirectoryRequest uploadDirectoryRequest =
                        new TransferUtilityUploadDirectoryRequest();
                        uploadDirectoryRequest.Directory = ResourceDir;
                        uploadDirectoryRequest.BucketName = m_cloud.m_bucket;
                        // Resources share the video's key prefix: for the key abc/720p.mp4 the
                        // files go under abc/.
                        uploadDirectoryRequest.KeyPrefix = m_cloud.m_key.Replace("720p.mp4", "");
                        // When the bridge holds a date, each file request in the directory upload
                        // gets an x-amz-date metadata entry.
                        if (m_cloud.m_date != "") uploadDirectoryRequest.UploadDirectoryFileRequestEvent += (s, e) => e.UploadRequest.Metadata.Add("x-amz-date", m_cloud.m_date);
                        m_cloud.logger?.Invoke( "debug", "DoUpload() uploading resources." );
                        transferUtility.UploadDirectory(uploadDirectoryRequest);
                        m_cloud.logger?.Invoke( "debug", "DoUpload() resource upload complete." );
                    }
                    catch (AmazonS3Exception amazonS3Exception)
                    {
                        // After this log the video upload still goes ahead; only S3 errors are
                        // caught here, others reach the outer catch.
                        m_cloud.logger?.Invoke( "error", "DoUpload() exception while uploading resources: " + amazonS3Exception.Message );
                        Console.WriteLine(amazonS3Exception.Message, amazonS3Exception.InnerException);
                    }
                }


                // Declared outside the try so both catch blocks can see whether a multipart upload
                // was started and abort it.
                InitiateMultipartUploadRequest initRequest = null;
                InitiateMultipartUploadResponse initResponse = null;

                try
                {
                    m_cloud.logger?.Invoke( "debug", "DoUpload() uploading video" );
                    List<UploadPartResponse> responses = new List<UploadPartResponse>();
                    initRequest = new InitiateMultipartUploadRequest { BucketName = m_cloud.m_bucket, Key = m_cloud.m_key };
                    initResponse = s3Client.InitiateMultipartUpload(initRequest);
                    long fileSize = new System.IO.FileInfo(VideoFile).Length;
                    long partSize = 5242880; // 5mb (5242880)

                    // Rounds up so a short tail gets its own part: a 12582912-byte file gives 2.4,
                    // so 3 parts, the last holding 2097152 bytes.
                    nTotalParts = (int)Math.Ceiling(fileSize / (double)partSize);

                    m_cloud.logger?.Invoke( "debug", "DoUpload() upload video in " + nTotalParts +" parts, " + partSize + " bytes each" );

                    long FilePosition = 0;
                    // S3 part numbers start at 1; the loop ends once FilePosition passes the file
                    // size, giving nTotalParts iterations.
                    for (int i = 1; FilePosition < fileSize; i++)
                    {
                        UploadPartRequest uploadRequest = new UploadPartRequest
                        {
                            BucketName = m_cloud.m_bucket,
                            Key = m_cloud.m_key,
                            UploadId = initResponse.UploadId,
                            PartNumber = i,
                            PartSize = partSize,
                            FilePosition = FilePosition,  //  location in the video file
                            FilePath = VideoFile };		     // 1 hour timeout: s3Client's own (AWSSDK 3.7 has no per-request timeout)

                        // Add Handler Event for Progress Tracking
                        uploadRequest.StreamTransferProgress
                        += new
                    EventHandler<Amazon.Runtime.StreamTransferProgressArgs>(uploadRequest_UploadPartProgressEvent);


                        m_cloud.logger?.Invoke( "debug", "DoUpload() uploading part " + i );
                        // Each part uploads synchronously, and its response is kept because
                        // completion needs every part's ETag.
                        responses.Add(s3Client.UploadPart(uploadRequest));

                        FilePosition += partSize;
                    }

                    CompleteMultipartUploadRequest CompRequest = new CompleteMultipartUploadRequest
                    {
                                BucketName = m_cloud.m_bucket,
                                Key = m_cloud.m_key,
                                UploadId = initResponse.UploadId };
                    CompRequest.AddPartETags(responses);

                    m_cloud.logger?.Invoke( "debug", "DoUpload() completing multipart video upload" );
                    CompleteMultipartUploadResponse compResponse = s3Client.CompleteMultipartUpload(CompRequest);
                }
                catch (AmazonS3Exception e)
                {
                    m_cloud.logger?.Invoke( "error", "DoUpload() S3 exception: " + e.Message + " " + e.ErrorCode );

                    // Attempt to abort the faulted upload.
                    if (initResponse != null)
                    {
                        // Aborting makes S3 discard the parts already stored under this UploadId.
                        try
                        {
                            m_cloud.logger?.Invoke( "debug", "DoUpload() attempting to abort multipart upload" );
                            s3Client.AbortMultipartUpload(new AbortMultipartUploadRequest
                            {
                                BucketName = m_cloud.m_bucket,
                                Key = m_cloud.m_key,
                                UploadId = initResponse.UploadId });
                        }
                        catch (Exception abortException)
                        {
                            m_cloud.logger?.Invoke("error", "DoUpload() exception while attempting to abort mp upload: " + abortException.Message);
                        }
                    }

                    // Known S3 message texts become user-facing advice; anything else passes the
                    // raw message, error code and stack trace.
                    if (e.Message.Contains("Maximum number of retry attempts"))
                    {
                        spCallback(false, 99, "Your network bandwidth is too low. Please check your network settings and try again.");
                    }
                    else if (e.Message.Contains("difference between the request time"))
                    {
                        m_cloud.logger?.Invoke("error", "DoUpload() detected S3 time/date slew exception.");
                        spCallback(false, 99, "The computer date/time appears to be incorrect. Please verify that your date and time are correct and upload again.");
                    }
                    else
                    {
                        spCallback(false, 99, e.Message + " " + e.ErrorCode + " " + e.StackTrace);
                    }

                    // Clears the bridge's uploading flag before returning, as the confirm step
                    // does on every outcome.
                    m_cloud.uploading = false;
                    return;
                }
                catch (Exception e)
                {
                    m_cloud.logger?.Invoke("error", "DoUpload() exception: " + e.Message);

                    // Attempt to abort the faulted upload.
                    if (initResponse != null)
                    {
                        try
                        {
                            m_cloud.logger?.Invoke("debug", "DoUpload() attempting to abort multipart upload");
                            s3Client.AbortMultipartUpload(new AbortMultipartUploadRequest
                            {
                                BucketName = m_cloud.m_bucket,
                                Key = m_cloud.m_key,
                                UploadId = initResponse.UploadId });
                        }
                        catch (Exception abortException)
                        {
                            m_cloud.logger?.Invoke( "error", "DoUpload() exception while attempting to abort mp upload: " + abortException.Message );
                        }
                    }

                    spCallback(false, 99, e.Message + " " + e.StackTrace);

                    m_cloud.uploading = false;
                    return;
                }


                // Confirms the finished upload by posting the resource version and a permission
                // code to the confirm resource on the bridge's client.
                RestRequest confirmRequest = new RestRequest(Method.POST);
                confirmRequest.AddParameter("version", Properties.Resources.version);

                confirmRequest.Resource = m_cloud.m_confirmId;
                // Permission codes: domain 2, public 0, private and any other value 1.
                switch (m_perm)
                {
                    case UploadPerm.UPLOAD_DOMAIN:
                        confirmRequest.AddParameter("perm", 2);
                        break;
                    case UploadPerm.UPLOAD_PUBLIC:
                        confirmRequest.AddParameter("perm", 0);
                        break;
                    case UploadPerm.UPLOAD_PRIVATE:
                    default:
                        confirmRequest.AddParameter("perm", 1);
                        break;
                }

                m_cloud.logger?.Invoke( "debug", "DoUpload() executing confirm request with perm: " + m_perm );
                lock (m_lock)
                {
                    var response = m_cloud.m_client.Execute( confirmRequest );
                    m_cloud.logger?.Invoke( "debug", "DoUpload() Uploaded " + nPartsComplete + " parts, expected " + nTotalParts + " parts..."  );

                    // A status code of 0 means no HTTP response arrived at all, so it is reported
                    // as a connection problem.
                    if (response.StatusCode == 0)
                    {
                        spCallback( false, 99, "Can't connect to Streamco. Check your network settings and try again." );
                    }
                    else if (response.StatusCode == HttpStatusCode.OK)
                    {
                        m_cloud.logger?.Invoke( "debug", "DoUpload() confirm request OK" );
                        ResponseParser parser = new ResponseParser();
                        // Unparsable content gives an empty map, which the lookups below turn into
                        // a KeyNotFoundException.
                        Dictionary<string, string> responseMap = parser.ProcessXML(response.Content.ToString());
						
						string resultStatus = null;
						
						// If url or status is missing, the failure callback runs in the catch and
						// resultStatus stays null, so neither branch below adds a second call;
						// m_Url is already updated when only status is missing.
						try
						{	
							m_cloud.m_Url = responseMap["url"];
							resultStatus = responseMap["status"];
						}
						catch (System.Collections.Generic.KeyNotFoundException e)
                        {
                            m_cloud.logger?.Invoke( "error", "DoUpload() confirm request exception: " + e.Message );
                            spCallback( false, 99, "Failure message: " + response.Content );
                        }
						
                        // Only the exact text SUCCESS counts, and the 100 sent here is the job's
                        // single full-progress report.
                        if(resultStatus == "SUCCESS")
                            spCallback( true, 100, m_cloud.m_Url );
                        else if(resultStatus != null)
                            spCallback( false, 99, "Failure message: " + response.Content );
                    }
                    else
                    {
                        m_cloud.logger?.Invoke( "error", "DoUpload() confirm request not OK, status: " + response.StatusCode );
                        spCallback( false, 99, "Failure message: " + response.Content );
                    }

                    // Runs for every confirm outcome, still inside the lock.
                    m_cloud.uploading = false;
                }
            }
            catch(ThreadAbortException)
            {
                // Aborting the thread lands here and is reported as a failure with progress 99.
                spCallback( false, 99, "Thread was being aborted" );
            }
            catch(Exception e)
            {
                // Catches anything not handled above, such as a missing Resources element or a
                // REST client error, reports it with 99 and clears the uploading flag.
                m_cloud.logger?.Invoke( "error", "DoUpload() exception: " + e.Message );
                spCallback( false, 99, e.Message );
                m_cloud.uploading = false;
            }
        }
    }
}
