// Stand-in for Unity's web requests, for the file:// paths the game loads songs from. The file is
// read when the request is sent.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        internal AudioClip clip;
        public string url { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        internal UnityWebRequest(string url) => this.url = url;

        /// <summary>
        /// The file is read at once and the operation comes back already done, whereas in Unity the
        /// request completes over later frames.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            if (File.Exists(path))
            {
                clip = AudioClip.FromFile(path);
                result = Result.Success;
            }
            else
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}
