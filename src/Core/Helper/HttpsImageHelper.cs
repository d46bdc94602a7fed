/*
 * Downloads an image from a URL with WebClient and returns its bytes as base64; blank input gives
 * null, and any exception is logged and also gives null.
 */
using System;
using System.Net;

namespace Callator.Huiwu.Core.Helper
{
    public static class HttpsImageHelper
    {
        /// <summary>下载图片(http/https)转 base64; 地址为空或下载失败得 null(失败记日志)</summary>
        public static string GetImage64(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            try
            {
                // OR-ing keeps the protocols already enabled and adds TLS 1.2 for the whole
                // process.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (var client = new WebClient())
                {
                    return Convert.ToBase64String(client.DownloadData(url));
                }
            }
            catch (Exception ex)
            {
                DefaultLogger.Error("下载图片失败: " + url, ex);
                return null;
            }
        }
    }
}
