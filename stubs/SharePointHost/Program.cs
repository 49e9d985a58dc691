// Stand-in for SharePoint Server: loads the farm from farm.xml, activates the Mailer feature,
// runs the due timer jobs and serves the site over HTTP through ASP.NET hosted in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SharePointHost
{
    public static class Program
    {
        public const string FeatureName = "Mailer";

        /// <summary>Start: mono SharePointHost.exe [farm.xml]; then "deactivate" or "activate" on standard input.</summary>
        public static void Main(string[] args)
        {
            string farmXml = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../farm.xml"));
            SPFarm.Load(farmXml);
            string sitePath = SPWebService.ContentService.WebApplications.First().IisSettings[SPUrlZone.Default].Path.FullName;
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", sitePath);
            host.Start(farmXml);
            string command;
            while ((command = Console.ReadLine()) != null)
                host.Feature(command.Trim());
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>Runs inside the ASP.NET application domain of the site folder.</summary>
    public class Host : MarshalByRefObject
    {
        private Guid siteId;

        public override object InitializeLifetimeService() { return null; }

        public void Start(string farmXml)
        {
            siteId = SPFarm.Load(farmXml);
            Features.Activate(siteId, Program.FeatureName);
            Console.WriteLine("Feature \"{0}\" aktiviert.", Program.FeatureName);
            // Due jobs run only here, once at start-up, and Feature does not call RunDueJobs. A
            // job that comes due later, or is scheduled by a later "activate" command, waits until
            // the next start. SharePoint's timer service keeps checking for due jobs while it
            // runs.
            Features.RunDueJobs();
            SPWebApplication webApplication = SPWebService.ContentService.WebApplications.First();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(webApplication.GetResponseUri(SPUrlZone.Default).ToString());
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            using (SPSite site = new SPSite(siteId))
            {
                Guid listId = site.OpenWeb().Lists[Program.FeatureName].ID;
                Console.WriteLine("SharePoint-Stand-in bereit: {0}_layouts/listview.aspx?List={1}", webApplication.GetResponseUri(SPUrlZone.Default), listId);
            }
        }

        /// <summary>The site features page's buttons: "activate" or "deactivate" the Mailer feature.</summary>
        public void Feature(string command)
        {
            if (command == "deactivate") Features.Deactivate(siteId, Program.FeatureName);
            else if (command == "activate") Features.Activate(siteId, Program.FeatureName);
            else return;
            Console.WriteLine("Feature \"{0}\": {1}", Program.FeatureName, command);
        }

        private void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    if (context.Request.Url.AbsolutePath == "/")
                    {
                        using (SPSite site = new SPSite(siteId))
                            context.Response.Redirect("/_layouts/listview.aspx?List=" + site.OpenWeb().Lists[Program.FeatureName].ID);
                        context.Response.Close();
                    }
                    else
                    {
                        HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context));
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.Abort();
                }
            }
        }
    }

    /// <summary>Hands one HttpListener request to ASP.NET and its answer back.</summary>
    internal class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly byte[] body;
        private readonly MemoryStream output = new MemoryStream();

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), null)
        {
            this.context = context;
            MemoryStream input = new MemoryStream();
            context.Request.InputStream.CopyTo(input);
            body = input.ToArray();
        }

        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        public override string GetRawUrl() { return context.Request.RawUrl; }
        public override string GetUriPath() { return context.Request.Url.AbsolutePath; }
        public override string GetFilePath() { return GetUriPath(); }
        public override string GetPathInfo() { return String.Empty; }
        public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, GetUriPath().TrimStart('/')); }
        public override int GetLocalPort() { return context.Request.LocalEndPoint.Port; }
        public override string GetServerName() { return context.Request.Url.Host; }
        public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }
        public override string GetUnknownRequestHeader(string name) { return context.Request.Headers[name]; }

        public override string[][] GetUnknownRequestHeaders()
        {
            return context.Request.Headers.AllKeys.Where(k => GetKnownRequestHeaderIndex(k) < 0)
                .Select(k => new[] { k, context.Request.Headers[k] }).ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return body; }
        public override int GetPreloadedEntityBodyLength() { return body.Length; }
        public override int GetTotalEntityBodyLength() { return body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription) { context.Response.StatusCode = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-length": case "transfer-encoding": case "connection": case "keep-alive": break;
                case "content-type": context.Response.ContentType = value; break;
                case "location": context.Response.RedirectLocation = value; break;
                default: context.Response.Headers.Add(name, value); break;
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] data = new byte[length < 0 ? file.Length - offset : length];
                int read = file.Read(data, 0, data.Length);
                output.Write(data, 0, read);
            }
        }

        public override void FlushResponse(bool finalFlush)
        {
            if (!finalFlush) return;
            context.Response.ContentLength64 = output.Length;
            output.WriteTo(context.Response.OutputStream);
        }

        public override void EndOfRequest() { context.Response.Close(); }
    }
}
