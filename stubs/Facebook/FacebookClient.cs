// Stand-in for the Facebook client library: a post is written into a folder on this machine,
// %TEMP%\FacebookPosts\<path>, instead of being sent.
using System;
using System.IO;

namespace Facebook
{
    public class FacebookClient
    {
        private readonly string accessToken;

        public FacebookClient(string accessToken)
        {
            this.accessToken = accessToken;
        }

        /// <summary>
        /// Writes each parameter of the post into the folder of path, a media stream as its file and
        /// any other value as text, and returns the new post's id.
        /// </summary>
        public object Post(string path, object parameters)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new InvalidOperationException("An access token is required to post.");
            }
            string id = Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Path.GetTempPath(), "FacebookPosts", path.Trim('/').Replace('/', '_'), id);
            Directory.CreateDirectory(folder);
            foreach (var property in parameters.GetType().GetProperties())
            {
                var value = property.GetValue(parameters, null);
                var media = value as FacebookMediaStream;
                if (media != null)
                {
                    using (var file = File.Create(Path.Combine(folder, Path.GetFileName(media.FileName))))
                    {
                        media.Value.CopyTo(file);
                    }
                }
                else
                {
                    File.WriteAllText(Path.Combine(folder, property.Name + ".txt"), Convert.ToString(value));
                }
            }
            return id;
        }
    }

    public class FacebookMediaStream
    {
        public string ContentType { get; set; }

        public string FileName { get; set; }

        public Stream Value { get; private set; }

        public FacebookMediaStream SetValue(Stream value)
        {
            Value = value;
            return this;
        }
    }
}
