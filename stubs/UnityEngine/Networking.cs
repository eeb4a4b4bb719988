// Stand-in for Unity's UnityWebRequest: sends with HttpClient, which honours the http_proxy setting.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking;

public interface IMultipartFormSection
{
    string sectionName { get; }
    byte[] sectionData { get; }
}

public class MultipartFormDataSection(string name, string data) : IMultipartFormSection
{
    public string sectionName => name;
    public byte[] sectionData => Encoding.UTF8.GetBytes(data);
}

public class DownloadHandler { public string text { get; internal set; } = ""; }

public class UnityWebRequest
{
    static readonly HttpClient client = new();
    Func<Task<HttpResponseMessage>> send;
    public bool isNetworkError { get; private set; }
    public bool isHttpError { get; private set; }
    public string error { get; private set; }
    public DownloadHandler downloadHandler { get; } = new();

    public static UnityWebRequest Get(string uri) => new() { send = () => client.GetAsync(uri) };

    public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
    {
        var content = new MultipartFormDataContent();
        foreach (var s in multipartFormSections) content.Add(new ByteArrayContent(s.sectionData), s.sectionName);
        return new() { send = () => client.PostAsync(uri, content) };
    }

    public AsyncOperation SendWebRequest()
    {
        var operation = new AsyncOperation();
        // The stub runs the request on a thread-pool task and sets isDone from that thread,
        // whereas Unity advances the operation on its main thread.
        Task.Run(async () =>
        {
            try
            {
                var response = await send();
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                // Any status outside 200–299 marks an HTTP error here, while Unity flags only
                // response codes of 400 and above.
                if (isHttpError = !response.IsSuccessStatusCode) error = response.ReasonPhrase;
            }
            catch (Exception e) { isNetworkError = true; error = e.Message; }
            operation.isDone = true;
        });
        return operation;
    }
}
