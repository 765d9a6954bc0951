/*
 * Sends the app's requests to a remote service and turns JSON replies into typed objects. Every
 * public method first checks for internet access and shows an alert instead of sending when there
 * is none. On any non-200 status or any exception, each method returns default(T), which is null
 * for these reference types, so callers must treat null as failure. GetAsync, PostAsync and
 * PostDictAsync share one HttpClient whose base address is URL and take relative paths. The upload
 * methods build a fresh HttpClient per call and put URL in front of the path themselves.
 * ExtensionMethods.GetQueryString flattens a model's non-null properties into query parameters for
 * the uploads.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DebtCollectionApp.Models;
using Newtonsoft.Json;
using DebtCollectionApp.Services;
using Xamarin.Forms;
using System.Web;
using System.Reflection;
using System.Linq;
using Xamarin.Essentials;
using System.Net;
using System.IO;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Text;

namespace DebtCollectionApp.Services
{
    /// <summary>
    /// Instances carry state. PostAsync and PostDictAsync write statusCode only on a 200 response,
    /// so after a failure it still holds the value from the last success, or 0.
    /// </summary>
    public class ServicessClient
    {
        /// <summary>
        /// Taken from the DEBTCOLLECTION_API environment variable when it is set. It must end with
        /// "/", because the upload methods concatenate it directly with a relative path, and
        /// relative URIs resolve beneath it only when it has a trailing slash.
        /// </summary>
        public static readonly string URL = Environment.GetEnvironmentVariable("DEBTCOLLECTION_API") ?? "http://203.0.113.10:7777/";
        public int statusCode;
        HttpClient httpClient;
        /// <summary>
        /// True only when Xamarin.Essentials reports full internet access; local-only or
        /// constrained access counts as disconnected.
        /// </summary>
        bool IsConnected => Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
        public ServicessClient()
        {
            var httpClientHandler = new HttpClientHandler();
            httpClient = new System.Net.Http.HttpClient(httpClientHandler);
            httpClient.BaseAddress = new Uri(URL);
            // Every request made through the shared client asks for JSON.
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }
        /// <summary>
        /// Uri is relative, for example Get_GetAllBranch followed by its query string. Only a 200
        /// body is deserialized as T; any other status, including other 2xx codes, falls through to
        /// default(T).
        /// </summary>
        public async Task<T> GetAsync<T>(string Uri) where T : class
        {
            if (IsConnected)
            {
                try
                {
                    HttpResponseMessage response = await httpClient.GetAsync(Uri);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception e) { return default(T); }
            }
            else
            {
                // Needs Application.Current.MainPage to be set. The alert is awaited, so the
                // returned task completes only after the user dismisses it.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "check your connection", "ok");
            }
            return default(T);
        }

        /// <summary>
        /// Sends attachments as multipart form parts and the entry model as query parameters of the
        /// same POST. The body carries only files; the model travels only in the URL.
        /// </summary>
        public async Task<T> PostFileAsyncWithFile<T>(string url, OnlineCollectionEntryModel param,List<AttachmentModel> attachment) where T : class
        {
            if (IsConnected)
            {
                try
                {
                    // A new client is created and disposed for each upload, so the shared client's
                    // JSON Accept header does not apply here.
                    using (var client = new HttpClient())
                    {
                        using (var content = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")))
                        {
                            if (attachment != null)
                            {
                                foreach (AttachmentModel item in attachment)
                                {
                                    // An attachment lacking either a file name or a key is
                                    // silently skipped. Each kept one becomes a part named
                                    // "Attachment_" + Key, so two items with the same key produce
                                    // two parts with the same name.
                                    if (!string.IsNullOrEmpty(item.fileName) && !string.IsNullOrEmpty(item.Key))
                                    {
                                        content.Add(new StreamContent(new MemoryStream(item.pathFile)), "Attachment_" + item.Key, item.fileName);
                                    }
                                }
                            }
                            if (param != null)
                            {
                                // The leading "model.Master." is added here because GetQueryString
                                // puts its prefix only between pairs, not before the first.
                                // Example: a Master with Amount 50 and Note "a b" gives
                                // "?model.Master.Amount=50&model.Master.Note=a+b". If every Master
                                // property is null, the URL ends in a bare "model.Master.".
                                url = url + "?model.Master." + param.Master.GetQueryString("model.Master.");
                                int i = 0;
                                // Cheques are indexed from 0, so keys read model.Cheques[0].X,
                                // model.Cheques[1].X and so on. A null Master or a null Cheques
                                // list throws inside the try, and the call returns default(T).
                                foreach (var item in param.Cheques)
                                {
                                    url = url + "&model.Cheques[" + i.ToString() + "]." + item.GetQueryString("model.Cheques[" + i.ToString() + "].");
                                    ++i;
                                }
                            }
                            using (var result = await client.PostAsync(URL + url, content))
                            {
                                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
                                }
                                else
                                    return default(T);
                            }
                        }
                    }
                }
                catch (Exception e) { return default(T); }
            }
            else{
                await Application.Current.MainPage.DisplayAlert("Alert", "Connection error /No Connection", "Ok");
            }
            return default(T);
        }
        /// <summary>
        /// Follows the same flow as PostFileAsyncWithFile, with one attachment. It goes into a part
        /// named plainly "Attachment" and is added whenever the object is non-null, with no check
        /// on its file name.
        /// </summary>
        public async Task<T> PostFileAsyncWithOneFile<T>(string url, OnlineCollectionEntryModel param, AttachmentModel attachment) where T : class
        {
            if (IsConnected)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        using (var content = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")))
                        {
                            if (attachment != null)
                            {
                                content.Add(new StreamContent(new MemoryStream(attachment.pathFile)), "Attachment", attachment.fileName);
                            }
                            if (param != null)
                            {
                                url = url + "?model.Master." + param.Master.GetQueryString("model.Master.");
                                int i = 0;
                                foreach (var item in param.Cheques)
                                {
                                    url = url + "&model.Cheques[" + i.ToString() + "]." + item.GetQueryString("model.Cheques[" + i.ToString() + "].");
                                    ++i;
                                }
                            }
                            using (var result = await client.PostAsync(URL + url, content))
                            {
                                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
                                }
                                else
                                    return default(T);
                            }
                        }
                    }
                }
                catch (Exception e) { return default(T); }
            }
            else{
                await Application.Current.MainPage.DisplayAlert("Alert", "Connection error /No Connection", "Ok");
            }
            return default(T);
        }
        /// <summary>
        /// Uploads at most one file and no model. Nothing is appended to url, so it must already
        /// carry any query parameters the server needs.
        /// </summary>
        public async Task<T> PostFileAsyncWithFileFollowup<T>(string url, byte[] pathFile, string fileName) where T : class
        {
            if (IsConnected)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        using (var content = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")))
                        {
                            // The file is sent only when a name is given. With no name, the POST
                            // still goes out with an empty multipart body and pathFile is never
                            // read.
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                content.Add(new StreamContent(new MemoryStream(pathFile)), "Attachment", fileName);
                            }

                            using (var result = await client.PostAsync(URL + url, content))
                            {
                                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
                                }
                                else
                                    return default(T);
                            }
                        }
                    }
                }
                catch (Exception e) { return default(T); }
            }
            else{
                await Application.Current.MainPage.DisplayAlert("Alert", "Connection error /No Connection", "Ok");
            }
            return default(T);
        }
        /// <summary>
        /// Wraps the order, serialized to JSON, as the single unnamed part of a multipart body
        /// rather than sending it as a plain JSON body.
        /// </summary>
        public async Task<T> PostOnlineOrder<T>(string url, SaveOnlineOrderModel param) where T : class
        {
            if (IsConnected)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        using (var content = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")))
                        {

                            StringContent stringContent = new StringContent(JsonConvert.SerializeObject(param), Encoding.UTF8, "application/json");
                            content.Add(stringContent);

                            using (var result = await client.PostAsync(URL + url, content))
                            {
                                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
                                }
                                else
                                    return default(T);
                            }
                        }
                    }
                }
                catch (Exception e) { return default(T); }
            }
            else{
                await Application.Current.MainPage.DisplayAlert("Alert", "Connection error /No Connection", "Ok");
            }
            return default(T);
        }
        /// <summary>
        /// Sends param as a JSON body through the shared client; a null param serializes to the
        /// literal "null".
        /// </summary>
        public async Task<T> PostAsync<T>(string Uri, object param) where T : class
        {
            if (IsConnected)
            {
                try
                {
                    StringContent cont = new StringContent(JsonConvert.SerializeObject(param), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await httpClient.PostAsync(Uri, cont);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        statusCode = (int)response.StatusCode;
                        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception e) { return default(T); }
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "check your connection", "ok");
            }
            return default(T);
        }
        /// <summary>
        /// Posts param as application/x-www-form-urlencoded fields. The JSON round trip turns its
        /// top-level properties into name/value strings, so { Id = 5, Name = "x" } becomes
        /// Id=5&amp;Name=x. A property that is itself an object cannot become a string, and the
        /// resulting exception yields default(T).
        /// </summary>
        public async Task<T> PostDictAsync<T>(string Uri, object param) where T : class
        {
            if (IsConnected)
            {
                try
                {
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(param));
                    var dictionary = new FormUrlEncodedContent(dict);
                    HttpResponseMessage response = await httpClient.PostAsync(Uri, dictionary);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        statusCode = (int)response.StatusCode;
                        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception e) { return default(T); }
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "check your connection", "ok");
            }
            return default(T);
        }
    }
    public static class ExtensionMethods
    {
        /// <summary>
        /// Lists each public property with a non-null value as Name=value, URL-encoding the value's
        /// ToString. It joins the pairs with "&amp;" + prefex, so the first pair carries no prefix
        /// and the caller must supply it. Returns an empty string when every property is null. Pair
        /// order follows reflection order, which .NET does not guarantee.
        /// </summary>
        public static string GetQueryString(this object obj, string prefex)
        {
            var results = from p in obj.GetType().GetProperties()
                          where p.GetValue(obj, null) != null
                          select p.Name + "=" + HttpUtility.UrlEncode(p.GetValue(obj, null).ToString());

            string str = String.Join("&" + prefex, results.ToArray());

            return str;
        }

    } 
}
