/*
 * Plays a YouTube video full screen: it fetches the video info, pulls the first stream URL out of
 * it and passes that to Handheld.PlayFullScreenMovie. PlayYoutubeVideo checks the feature flag and
 * its arguments, then runs the loading coroutine on the supplied MonoBehaviour, since this class
 * is not a component. When the settings enable the server path, a configured server URL is first
 * asked for a link, and that link is fetched to get the info; otherwise the info is requested
 * directly. Errors at each step are logged and reported through onPlayError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Helpers;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.Base.Common
{
    public class VideoManager
    {
        private const string YoutubeGetVideoInfoLinkFormat = "http://www.youtube.com/get_video_info?&video_id={0}";

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private ScreenOrientation _orientation;

        /// <summary>
        /// Both flags read false when any link in the settings chain is missing.
        /// </summary>
        public bool IsAvaliable
        {
            get
            {
                if (AppModel.Settings == null ||
                    AppModel.Settings.Features == null ||
                    AppModel.Settings.Features.Video == null)
                    return false;
                return AppModel.Settings.Features.Video.CanPlayYoutubeVideo;
            }
        }

        public bool CallServerToGetLink
        {
            get
            {
                if (AppModel.Settings == null ||
                    AppModel.Settings.Features == null ||
                    AppModel.Settings.Features.Video == null)
                    return false;
                return AppModel.Settings.Features.Video.UseServerToGetLink;
            }
        }

        public void PlayYoutubeVideo(MonoBehaviour processor, string videoId, Action onPlayStart = null, Action onPlayError = null)
        {
            if (!IsAvaliable)
            {
                Log.Warn("Play youtube video functionality is disabled.");
                return;
            }

            if (string.IsNullOrEmpty(videoId))
            {
                Log.Error("Cant play video: Video id is null or empty.");
                return;
            }

            if (processor == null)
            {
                Log.Error("Cant play video: MonoBegaviour processor is null");
                return;
            }

            processor.StartCoroutine(LoadAndPlayYoutubeVideo(videoId, onPlayStart, onPlayError));
        }

        private IEnumerator LoadAndPlayYoutubeVideo(string videoId, Action onPlayStart, Action onPlayError)
        {
            // Either format string takes the video id as {0}. On the server path, a missing
            // ServerUrlFormat yields an empty format.
            var videoUrl = CallServerToGetLink ? GetLinkServerUrlFormat() : YoutubeGetVideoInfoLinkFormat;

            var wwwForm = new WWWForm();
            var unityWebRequest = string.Format(videoUrl, videoId);
            var www = new WWW(unityWebRequest, wwwForm);

            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Log.Error("Cant load video url: " + www.error);
                if (onPlayError != null)
                    onPlayError.Invoke();
                yield break;
            }

            // On the server path the first response body is itself a URL, fetched here as a second
            // request. Otherwise the first response is reused and there is no second wait.
            var request = CallServerToGetLink ? new WWW(www.text) : www;

            if (CallServerToGetLink)
                yield return request;

            if (!string.IsNullOrEmpty(request.error))
            {
                Log.Error("Cant load video url: " + request.error);
                if (onPlayError != null)
                    onPlayError.Invoke();
                yield break;
            }

            var videoInfo = CallServerToGetLink ? request.text : www.text;
            string url;
            // Malformed info throws inside the parsers; the catch turns that into a null url,
            // which is handled below as no stream.
            try
            {
                url = GetDirectVideoUrlFromVideoInfo(videoInfo);
            }
            catch (Exception e)
            {
                Log.Error("Cant parse video info: " + e.Message);
                url = null;
            }

            if (string.IsNullOrEmpty(url))
            {
                Log.Error("Cant play video: no stream url in video info.");
                if (onPlayError != null)
                    onPlayError.Invoke();
                yield break;
            }

            Log.Info("Playing video: " + url);

            Exception ex = null;
            try
            {
                if (onPlayStart != null)
                    onPlayStart.Invoke();

                // Forces landscape for playback. The finally restores the saved orientation
                // whether the movie call returns or throws.
                AllowAutoRotation(true);
                Handheld.PlayFullScreenMovie(url, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);

            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                AllowAutoRotation(false);
            }

            if (ex != null)
            {
                Log.Error("Error while playing video: " + ex.Message);
                if (onPlayError != null)
                    onPlayError.Invoke();
            }

            yield break;
        }

        private static string GetLinkServerUrlFormat()
        {
            if (AppModel.Settings == null ||
                    AppModel.Settings.Features == null ||
                    AppModel.Settings.Features.Video == null ||
                string.IsNullOrEmpty(AppModel.Settings.Features.Video.ServerUrlFormat))
                return string.Empty;
            return AppModel.Settings.Features.Video.ServerUrlFormat;
        }

        /// <summary>
        /// Returns empty when the info has no url_encoded_fmt_stream_map; otherwise returns the
        /// first url among the comma-separated formats. The map value is URL-decoded once, and each
        /// format's url field is decoded again. Example: a decoded map of url=A&amp;itag=1,url=B
        /// gives the list [A, B] and returns A. A format without a url key throws
        /// KeyNotFoundException.
        /// </summary>
        public static string GetDirectVideoUrlFromVideoInfo(string videoInfoStr)
        {
            var list = new List<string>();

            string urlEncodedFmtStreamMapStr;
            var parsedUrl = ParseUrl(videoInfoStr);
            if (!parsedUrl.TryGetValue("url_encoded_fmt_stream_map", out urlEncodedFmtStreamMapStr))
                return string.Empty;

            var urlEncodedFmtStreamMap = UrlUtils.UrlDecode(urlEncodedFmtStreamMapStr);

            var formats = urlEncodedFmtStreamMap.Split(',');
            foreach (var format in formats)
            {
                var parsedFormat = ParseUrl(format);
                var url = UrlUtils.UrlDecode(parsedFormat["url"]);
                list.Add(url);
            }

            return list.FirstOrDefault();
        }

        /// <summary>
        /// Splits on '&amp;' and splits each part at its first '=', so values may contain further
        /// '='. A repeated key keeps its last value, and a part with no '=' makes IndexOf return -1
        /// and Substring throw.
        /// </summary>
        public static Dictionary<string, string> ParseUrl(string url)
        {
            var urlDictionary = new Dictionary<string, string>();

            var parameters = url.Split('&');
            foreach (var parameter in parameters)
            {
                var splitIndex = parameter.IndexOf("=", StringComparison.Ordinal);
                var key = parameter.Substring(0, splitIndex);
                var value = parameter.Substring(splitIndex + 1);
                urlDictionary[key] = value;
            }

            return urlDictionary;
        }

        /// <summary>
        /// True saves the current orientation and forces LandscapeLeft; false restores the saved
        /// value. Each false call must therefore follow a true call on the same instance.
        /// </summary>
        private void AllowAutoRotation(bool status)
        {
            if (status)
            {
                _orientation = Screen.orientation;
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
            else
                Screen.orientation = _orientation;
        }
    }
}
