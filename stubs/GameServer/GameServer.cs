// Stand-in for the game's web server (the PHP pages that the login screen posts to), which is not
// rebuilt: a small HTTP server on 127.0.0.1 answering playerLogin2.php, getRank.php and
// playerSetCountryCode.php from accounts kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

public sealed class GameServer : IDisposable
{
    public class Account
    {
        public string Password;
        public int Xp;
        public string CountryCode;
    }

    /// <summary>The address that the pages are under, ending with "/".</summary>
    public readonly string Url;
    public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();

    private readonly HttpListener _listener = new HttpListener();

    /// <summary>Starts the server with accounts given as "login:password:xp".</summary>
    public GameServer(params string[] accounts)
    {
        foreach (string account in accounts)
        {
            string[] parts = account.Split(':');
            Accounts[parts[0]] = new Account { Password = parts[1], Xp = int.Parse(parts[2]) };
        }

        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = _listener.GetContext(); } catch (Exception) { return; }

            NameValueCollection form;
            using (var reader = new StreamReader(context.Request.InputStream))
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            string answer;
            lock (Accounts)
                answer = Answer(context.Request.Url.AbsolutePath.TrimStart('/'), form, context.Request.RemoteEndPoint.Address.ToString());

            byte[] body = Encoding.UTF8.GetBytes(answer ?? string.Empty);
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    private string Answer(string page, NameValueCollection form, string callerIP)
    {
        Account account;
        switch (page)
        {
            case "playerLogin2.php":
                string login = form["formLogin"] ?? string.Empty, password = form["formPassword"] ?? string.Empty;
                if (login.Length == 0 || password.Length == 0)
                    return "missingLoginOrPass";
                if (form["guiMode"] == "newAccount")
                {
                    if (Accounts.ContainsKey(login))
                        return "accountAlreadyExists";
                    Accounts[login] = new Account { Password = password };
                    return "createdAccount";
                }
                if (login == "Guest" && password == "Guest")
                {
                    if (!Accounts.ContainsKey(callerIP))
                        Accounts[callerIP] = new Account { Password = callerIP };
                    return callerIP + "~" + Accounts[callerIP].Xp;
                }
                if (!Accounts.TryGetValue(login, out account))
                    return "noAccount";
                return account.Password == password ? login + "~" + account.Xp : "wrongPassword";
            case "getRank.php":
                // 0 for an unknown login, else 1 for the most XP.
                if (!Accounts.TryGetValue(form["loginName"] ?? string.Empty, out account))
                    return "0";
                return (Accounts.Values.Count(a => a.Xp > account.Xp) + 1).ToString();
            case "playerSetCountryCode.php":
                if (!Accounts.TryGetValue(form["login"] ?? string.Empty, out account))
                    return "noAccount";
                account.CountryCode = form["countryCode"];
                return "success";
        }
        return null;
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
