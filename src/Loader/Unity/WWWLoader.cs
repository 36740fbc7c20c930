/*
 * Downloads a resource's bytes with Unity's WWW class by awaiting a coroutine that watches
 * progress and then checks the response status. LoadAsync tries again while the result is null or
 * empty, up to RetryMax attempts. LoadRoutine throws a TimeoutException when progress stalls for
 * longer than Timeout, and an HttpClientException when the status lacks 200 or no status header
 * came back.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using WelneLio;
using GeneratedCommon;
using GeneratedCommon.Api;
using UnityEngine;

namespace WelneLio.Loader.Unity
{
    public class WWWLoader : ResourceLoader<byte[]>
    {
        private const int RetryMax = 5;

        public TimeSpan Timeout { get; set; }
        public float DownloadProgress { get; private set; }

        public WWWLoader(IResourceInfo info) : base(info)
        {

        }

        public override async Task<byte[]> LoadAsync()
        {
            var retryCount = 0;      // リトライするたびに増加させる
            byte[] bytes = null;

            while((bytes == null || bytes.Length == 0) && retryCount < RetryMax)
            {
                // DownloadCacheを使うとプログレス表示がうまく行かない(MaxReached検証機を対象に確認) 
                // http://issuetracker.unity3d.com/issues/distorted-download-cache-results-in-error-on-web-builds
                var separator = ResourceInfo.Url.Contains("?") ? '&' : '?';
                // The ticks query value makes every request URL distinct; for example, a URL
                // already holding "?a=1" becomes "...?a=1&time=<ticks>".
                using(var www = new WWW(ResourceInfo.Url + separator + $"time={DateTime.Now.Ticks}"))
                {
                    await LoadRoutine(www).StartCoroutine();
                    bytes = www.bytes;
                }
                retryCount++;
            }

            // After five empty results, this returns whatever the last attempt produced.
            return bytes;
        }

        private IEnumerator LoadRoutine(WWW www)
        {
            var lastTime = new TimeSpan(DateTime.Now.Ticks);
            while (www.isDone == false)
            {
                yield return null;
                // The stall timer resets whenever progress moves or reaches 1. With Timeout at 10
                // s and progress stuck at 0.4 for 11 s, a TimeoutException is thrown; a zero
                // Timeout disables the check.
                if(www.progress < 1f &&  DownloadProgress == www.progress)
                {
                    var elapsedTime = new TimeSpan(DateTime.Now.Ticks) - lastTime;
                    if (Timeout != TimeSpan.Zero && elapsedTime > Timeout)
                    {
                        throw new TimeoutException();
                    }
                }
                else
                {
                    lastTime = new TimeSpan(DateTime.Now.Ticks);
                }
                // ダウンロードの進捗は別に持っておく
                DownloadProgress = www.progress;
            }
            // 何もレスポンスヘッダがない時はサーバー到達できない = 電波が届かない場所にいる
            if (www.responseHeaders.TryGetValue("STATUS", out string status))
            {
                // Any status text lacking "200", such as a 404 status line, is treated as a bad
                // response.
                if (!status.Contains("200"))
                {
                    // レスポンスがあるがおかしい時は OK 以外のレスポンスがある想定外の例外
                    throw new HttpClientException("想定外の通信エラー status: " + status, www.url, HttpClientExceptionType.ResponseFormatException, new Exception(www.error), false);
                }
            }
            else
            {
                throw new HttpClientException("電波が届かない環境にいます。電波状況を確認してください。", www.url, HttpClientExceptionType.TimeoutException, new Exception(www.error), true);
            }
        }
    }
}
