/*
 * Sends JSON POST requests through a shared HttpClient: one to the authentication URL, parsed as
 * LoginEntity, and one to the game API base URL plus a path, parsed as Entity. LogInAPI is the
 * singleton that exposes these as LogIn, GetVersion and SavePath. Exceptions are logged and
 * rethrown, so callers must handle network failures.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public abstract class BaseHttpAPI<T> : BaseSingleton<T> where T : Component
{
    /// <summary>
    /// One client per component, reused for every request.
    /// </summary>
    private HttpClient client = new HttpClient();
    /// <summary>
    /// Serialized, so values set on the component replace these defaults.
    /// </summary>
    [SerializeField] string m_authURL = "https://auth.survival-arena.example/api/authenticate1";
    [SerializeField] string m_gameApiURL = "https://gameapi.survival-arena.example/";

    protected async Task<LoginEntity> PostAuth(object body)
    {
        try
        {
            client ??= new HttpClient();
            var request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(m_authURL),

                Content = new StringContent(JsonUtility.ToJson(body), Encoding.UTF8, "application/json")
            };
            
            // Unlike Post, the status code is not checked, so an error body is still parsed.
            var response = await client.SendAsync(request);
            var json = await response.Content.ReadAsStringAsync();

            // JsonUtility fills only public fields whose names match JSON keys; missing keys keep
            // their defaults.
            var result = JsonUtility.FromJson<LoginEntity>(json);

            return result ?? new LoginEntity();
        }
        catch (Exception e)
        {
            Debug.Log("response" + e);
            throw;
        }
    }

    protected async Task<Entity> Post(string name, object body )
    {
        try
        {
            var request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(m_gameApiURL + name),

                Content = new StringContent(JsonUtility.ToJson(body), Encoding.UTF8, "application/json")
            };

            request.Headers.Add(HttpRequestHeader.Authorization.ToString(), "Bearer ");
            request.Headers.Add(HttpRequestHeader.Accept.ToString(), "application/json");
            request.Headers.Add("X-Version", "1");
            var response = await client.SendAsync(request);
            // A failed status yields an empty Entity, whose null linkDownload CheckUpdate treats
            // as no update.
            if (!response.IsSuccessStatusCode)
            {
                return new Entity();
            }
            var json = await response.Content.ReadAsStringAsync();
            
            var result = JsonUtility.FromJson<Entity>(json);

            return result ?? new Entity();
        }
        catch (Exception e)
        {
            Debug.Log("response" + e);
            throw;
        }
    }
} 

/// <summary>
/// Fields mirror the auth response keys so JsonUtility can fill them.
/// </summary>
public class LoginEntity
{
    public string id_token;
    public string detail;
    public string status;
    public int errorCode;
    public bool isError;
}

public sealed class LogInAPI : BaseHttpAPI<LogInAPI>
{
    public async Task<LoginEntity> LogIn(object body)
    {
        return await PostAuth( body);
    }

    public async Task<Entity> GetVersion(string path, object body)
    {
        return await Post(path, body);
    }

    /// <summary>
    /// Sends the same kind of request as GetVersion; only the path and body differ.
    /// </summary>
    public async Task<Entity> SavePath(string path, object body)
    {
        return await Post(path, body);
    }
}
