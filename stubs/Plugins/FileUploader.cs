// Stand-in for Plugin.FileUploader (Plugin.FileUploader, Plugin.FileUploader.Abstractions): a multipart/form-data
// POST with HttpClient, reported through FileUploadProgress, then FileUploadCompleted or FileUploadError.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Plugin.FileUploader.Abstractions;

namespace Plugin.FileUploader.Abstractions
{
    public class FilePathItem
    {
        public FilePathItem(string fieldName, string path)
        {
            FieldName = fieldName;
            Path = path;
        }

        public string FieldName { get; }
        public string Path { get; }
    }

    public class FileUploadResponse
    {
        public FileUploadResponse(string message, int statusCode, string tag)
        {
            Message = message;
            StatusCode = statusCode;
            Tag = tag;
        }

        // The response body, or the exception message when no answer came.
        public string Message { get; }

        // The HTTP status code, or -1 when no answer came.
        public int StatusCode { get; }

        public string Tag { get; }
    }

    public class FileUploadProgress
    {
        public FileUploadProgress(double percentage)
        {
            Percentage = percentage;
        }

        // 0 to 100.
        public double Percentage { get; }
    }
}

namespace Plugin.FileUploader
{
    public static class CrossFileUploader
    {
        public static FileUploaderImplementation Current { get; } = new FileUploaderImplementation();
    }

    public class FileUploaderImplementation
    {
        static readonly HttpClient Client = new HttpClient();

        public event EventHandler<FileUploadResponse> FileUploadCompleted;
        public event EventHandler<FileUploadResponse> FileUploadError;
        public event EventHandler<FileUploadProgress> FileUploadProgress;

        public Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem fileItem, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null)
        {
            return UploadFileAsync(url, new[] { fileItem }, null, headers, parameters);
        }

        // Posts each file under its field name and each non-null form value as a text field, with the given headers
        // (Content-Type excepted: the multipart body sets its own). Completes after the closing event has been raised.
        public async Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem[] fileItems, string tag, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null)
        {
            FileUploadResponse response;
            try
            {
                using (var content = new MultipartFormDataContent())
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    if (parameters != null)
                    {
                        foreach (var parameter in parameters)
                        {
                            if (parameter.Value != null)
                            {
                                content.Add(new StringContent(parameter.Value), parameter.Key);
                            }
                        }
                    }
                    foreach (var item in fileItems ?? new FilePathItem[0])
                    {
                        var file = new ByteArrayContent(File.ReadAllBytes(item.Path));
                        file.Headers.ContentType = new MediaTypeHeaderValue(ContentType(item.Path));
                        content.Add(file, item.FieldName, Path.GetFileName(item.Path));
                    }
                    if (headers != null)
                    {
                        foreach (var header in headers)
                        {
                            if (!string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            {
                                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            }
                        }
                    }
                    request.Content = content;

                    using (var answer = await Client.SendAsync(request).ConfigureAwait(false))
                    {
                        // The whole body has been sent once the answer arrives.
                        FileUploadProgress?.Invoke(this, new FileUploadProgress(100));
                        var body = await answer.Content.ReadAsStringAsync().ConfigureAwait(false);
                        response = new FileUploadResponse(body, (int)answer.StatusCode, tag);
                        if (answer.IsSuccessStatusCode)
                        {
                            FileUploadCompleted?.Invoke(this, response);
                            return response;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response = new FileUploadResponse(ex.Message, -1, tag);
            }
            FileUploadError?.Invoke(this, response);
            return response;
        }

        static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".mp4": return "video/mp4";
                case ".mov": return "video/quicktime";
                case ".3gp": return "video/3gpp";
                case ".wav": return "audio/wav";
                case ".mp3": return "audio/mpeg";
                case ".m4a": return "audio/mp4";
                default: return "application/octet-stream";
            }
        }
    }
}
