/*
 * Wraps the server's authentication endpoints: password login, passwordless token request and
 * validation, password reset, contact creation and reading the client login setting. Every method
 * turns a relative path into a full address with ServiceStackEx.GetQueryUri and sends the request
 * through the ServiceClient of the injected ContextBase. The synchronous methods catch failures,
 * log them and return a default response or false. The Task methods return a faulted task for null
 * input or a missing address, and otherwise hand back the client's own task without catching
 * anything.
 */
using System;
using CaltaVex.Classes;
using CaltaVex.Common;
using CaltaVex.Models.Interface;
using CaltaVex.Models.Server.Learnings;
using CaltaVex.Models.Server.RESTful;
using BrideMex.Common;
using ServiceStack;
using System.Threading.Tasks;
using ServiceStack.Logging;

namespace CaltaVex.Repository.Server
{
  public class HttpAuthApi
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof (HttpAuthApi));

    private const string PathAuth = "/api/Auth/ClientLogin";
    private const string PathCreateContact = "/api/Auth/CreateContact";
    private const string PathPasswordReset = "/api/Auth/PasswordReset";
    private const string PathPasswordlessToken = "/api/Auth/ClientPasswordlessToken";
    private const string PathPasswordlessAuth = "/api/Auth/ClientPasswordlessAuth";
    private const string PathClientLoginSetting = "/api/Auth/ClientLoginSetting";

    /// <summary>
    /// Supplies the shared ServiceClient used by every call; it is set once in the constructor and
    /// never replaced.
    /// </summary>
    private readonly ContextBase _contextBase;

    public HttpAuthApi(ContextBase contextBase)
    {
      _contextBase = contextBase;
    }

    public AuthResponse Login(string userName, string password, bool rememberMe)
    {
      // Blank credentials return an empty AuthResponse without contacting the server, and
      // CanCreate is not set, unlike the failure paths below.
      if (NetEx.AnyNullOrWhiteSpace(userName, password))return new AuthResponse();
      Uri query = ServiceStackEx.GetQueryUri(PathAuth, null);
      if (query == null)
      {
        Log.Error("queryUri is null");
        return new AuthResponse();
      }

      var request = new AuthRequest
      {
        UserName = userName,
        Password = password,
        RememberMe = rememberMe
      };

      try
      {
        AuthResponse response = _contextBase.ServiceClient.Post<AuthResponse>(query.ToString(), request);
        // Cookies are set only after a reply whose Result is true, and the caller's rememberMe
        // flag is passed on.
        if (response != null && response.Result)
          ServiceClientFactory.SetCookiesForDdService(rememberMe);
        // A null reply and a thrown exception both give a response with CanCreate set, so callers
        // see the two cases the same way.
        return response ?? new AuthResponse() { CanCreate = true };
      }
      catch (Exception ex)
      {
        Log.Error("Authentication fail", ex);
        return new AuthResponse() { CanCreate = true };
      }
    }

    /// <summary>
    /// Unlike Login, this sets no cookies after success, and server errors reach the caller only
    /// through the returned task.
    /// </summary>
    public Task<AuthResponse> PasswordlessAuthAsync(PasswordlessValidateRequest req)
    {
      if (req == null)
      {
        // The error is reported as a faulted task instead of being thrown, so it is seen only when
        // the caller observes the task.
        return TaskAsyncHelper.FromError<AuthResponse>(new ArgumentNullException("req"));
      }
      Uri query = ServiceStackEx.GetQueryUri(PathPasswordlessAuth, null);
      if (query == null)
      {
        return TaskAsyncHelper.FromError<AuthResponse>(new NullReferenceException("queryUri is null"));
      }

      return _contextBase.ServiceClient.PostAsync<AuthResponse>(query.ToString(), req);
    }

    public Task<PasswordlessTokenResponse> PasswordlessTokenAsync(
      PasswordlessTokenRequest req)
    {
      if (req == null)
      {
        Log.Error("req is null");
        return TaskAsyncHelper.FromError<PasswordlessTokenResponse>(new ArgumentNullException("req"));
      }
      Uri query = ServiceStackEx.GetQueryUri(PathPasswordlessToken, null);
      if (query == null)
      {
        return TaskAsyncHelper.FromError<PasswordlessTokenResponse>(new NullReferenceException("queryUri is null"));
      }

      return _contextBase.ServiceClient.PostAsync<PasswordlessTokenResponse>(query.ToString(), req);
    }

    public ClientLoginSettingResponse GetClientLoginSetting()
    {
      Uri query = ServiceStackEx.GetQueryUri(PathClientLoginSetting, null);
      if (query == null)
      {
        Log.Error("queryUri is null");
        return new ClientLoginSettingResponse();
      }

      try
      {
        // A null reply is replaced by a default object, so every path of this method returns a
        // non-null setting.
        return _contextBase.ServiceClient.Get<ClientLoginSettingResponse>(query.ToString())
               ?? new ClientLoginSettingResponse();
      }
      catch (Exception ex)
      {
        Log.Error("Get client login setting fail.", ex);
        return new ClientLoginSettingResponse();
      }
    }

    /// <summary>
    /// Posts a caller-built AuthRequest to the same endpoint as Login, but sets no cookies and
    /// leaves handling of server failures to the caller.
    /// </summary>
    public Task<AuthResponse> LoginAsync(AuthRequest req)
    {
      if (req == null)
      {
        Log.Error("req is null");
        return TaskAsyncHelper.FromError<AuthResponse>(new ArgumentNullException("req"));
      }
      Uri query = ServiceStackEx.GetQueryUri(PathAuth, null);
      if (query == null)
      {
        return TaskAsyncHelper.FromError<AuthResponse>(new NullReferenceException("queryUri is null"));
      }

      return _contextBase.ServiceClient.PostAsync<AuthResponse>(query.ToString(), req);
    }

    public bool CreateContact(CreateContactBySidRequest req)
    {
      // Email and AccountSid must both be non-blank; otherwise false is returned without sending a
      // request.
      if(req == null || NetEx.AnyNullOrWhiteSpace(req.Email, req.AccountSid))return false;
      Uri query = ServiceStackEx.GetQueryUri(PathCreateContact, null);
      if (query == null)
      {
        Log.Error("queryUri is null");
        return false;
      }

      try
      {
        CreateContactBySidResponse response =
          _contextBase.ServiceClient.Post<CreateContactBySidResponse>(query.ToString(), req);
        // True only when the server replied and reported Result; null replies and exceptions both
        // give false.
        return response != null && response.Result;
      }
      catch (Exception ex)
      {
        Log.Error("Create Contact Fail", ex);
        return false;
      }
    }

    public Task<PasswordResetResponse> PasswordResetAsync(
      PasswordResetRequest req)
    {
      if (req == null)
      {
        Log.Error("req is null");
        return TaskAsyncHelper.FromError<PasswordResetResponse>(new ArgumentNullException("req"));
      }
      Uri query = ServiceStackEx.GetQueryUri(PathPasswordReset, null);
      if (query == null)
      {
        return TaskAsyncHelper.FromError<PasswordResetResponse>(new NullReferenceException("queryUri is null"));
      }

      return _contextBase.ServiceClient.PostAsync<PasswordResetResponse>(query.ToString(), req);
    }
  }
}
