/*
 * Builds notification texts from template files, then sends them by SMTP or writes them to the
 * Windows event log. A body template gets its placeholders replaced, including a header and a
 * stylesheet that also come from templates. SendMessage loads MailSettings and passes everything
 * to the private overload, which builds the message with an embedded logo. Mail failures are
 * reported through ErrorMessage, where null means success, and event-log failures are only logged.
 * The static Server switches every instance between web-relative and options-based paths.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using log4net;
using System.Collections.Specialized;
using VALRABEX.Sync.Settings;
using System.IO;
using System.Threading;
using System.Diagnostics;
using VALRABEX.Common.Locale;

namespace VALRABEX.Sync {
  public class Mailer {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public string ErrorMessage;
    private GlobalOptions GO { get; set; }
    private LocState LS { get; set; }
    public static System.Web.HttpServerUtility Server { get; set; } // Only for On-Demand

    public Mailer() {
      GO = GlobalOptions.SharedInstance;
      LS = Loc.SharedInstance;
    }

    public Mailer(GlobalOptions go, LocState ls) {
      GO = go;
      LS = ls;
    }

    /// <summary>
    /// Sends notification email as specified by strings dictionary arguments and email template.
    ///  
    /// </summary>
    /// <param name="subject">Subject of notification email</param>
    /// <param name="args">Arguments to embed in email body</param>
    /// <param name="templateId">email template file name</param>
    public void SendNotification(string subject, StringDictionary args, string templateId ) {
      string body = CreateMessageBody(args, templateId);
      SendMessage(subject, body);
    }

    public void WriteEventLog(string subject, StringDictionary args, string templateId, Notification n) {
      try {
        string eventViewerSourceName = LS.S("$appshortname");
        // Creating an event source needs administrative rights; that failure and every other one
        // is caught below and only logged at Debug level. After creating the source, the code
        // pauses three seconds before writing.
        if (!EventLog.SourceExists(eventViewerSourceName)) {
          EventLog.CreateEventSource(eventViewerSourceName, eventViewerSourceName);
          Thread.Sleep(3000);
        }
        string body = CreateMessageBody(args, templateId);

        EventLog eventLog = new EventLog();
        eventLog.Source = eventViewerSourceName;

        EventLogEntryType entryType = MapEventLogEntryType(n.EntryType);
        eventLog.WriteEntry(subject + "<br>\n" + body, entryType );
      }
      catch (Exception ex) {
        log.Debug("Error in WriteEventLog: " + ex.Message);
      }
    }


    /// <summary>
    /// Placeholders are replaced by plain text search, so the keys carry their % delimiters. %css%
    /// gets the text of Style.css and %header% gets the processed Header.tpl. GetHeaderText also
    /// adds %appshortname% and %serviceid% to the same dictionary, so the body can use them as
    /// well. A caller's dictionary is changed in place.
    /// </summary>
    public string CreateMessageBody(StringDictionary args, string templateId) {
      string body = GetTemplateText(templateId);

      if (args == null) {
        args = new StringDictionary();
      }
      args["%css%"] = GetTemplateText("Style.css");
      args["%header%"] = GetHeaderText(args);

      body = ProcessTemplate(body, args);
      return body;
    }

    /// <summary>
    /// Any value other than Information or Warning becomes Error.
    /// </summary>
    private EventLogEntryType MapEventLogEntryType(NotificationEntryType nType) {
      // Map them manually because not to depend on windows constants
      EventLogEntryType entryType = EventLogEntryType.Error;
      if (nType == NotificationEntryType.Information) {
        entryType = EventLogEntryType.Information;
      }
      else if (nType == NotificationEntryType.Warning) {
        entryType = EventLogEntryType.Warning;
      }
      return entryType;
    }

    /// <summary>
    /// Abstracts templates location depending on being ran as On-Demand(SAAS)
    ///  or On-Premise service
    /// </summary>
    /// <param name="tplName"></param>
    /// <returns></returns>
    private String GetTemplateText(string tplName) {
      if (Server != null) {
        return GetTemplateTextOnDemand(tplName);
      }
      else {
        return GetTemplateTextOnPremise(tplName);
      }
    }

    private string GetIconPath() {
      if (Server != null) {
        return Server.MapPath("Icons/App.png");
      }
      else {
        // Hack to get current directory in DEBUG - due to differences
        //  when running directly or under Visual Studio debugger
        string ip = LS.IP("App.png");
        // If the file is not found, the code falls back to ..\..\Icons\App.png, made absolute
        // through DirectoryInfo. If that file is also missing, the LinkedResource in SendMessage
        // fails and the error ends up in ErrorMessage.
        if (!File.Exists(ip)) {
          ip = LS.IP("..\\..\\Icons\\App.png");
          DirectoryInfo di = new DirectoryInfo(ip);
          ip = di.FullName;
        }
        return ip;
      }
    }

    private String GetTemplateTextOnPremise(string tplName) {
      // A template in CustomEmailTemplates overrides the one with the same name in EmailTemplates.
      // If neither exists, the method returns "file not found: " plus the name, and that text then
      // appears in the mail instead of an error being raised.
      string templatesDir = GO.ResolveTemplatesPath("notifications");
      string templatePath = Path.Combine(templatesDir, "CustomEmailTemplates/" + tplName);
      if (!File.Exists(templatePath)) {
        templatePath = Path.Combine(templatesDir, "EmailTemplates/" + tplName);
      }
      string ret = "file not found: " + tplName;
      if (File.Exists(templatePath)) {
        ret = File.ReadAllText(templatePath);
      }
      return ret;
    }

    private String GetTemplateTextOnDemand(string tplName) {
      string templatePath = Server.MapPath("CustomEmailTemplates/" + tplName);
      if (!File.Exists(templatePath)) {
        templatePath = Server.MapPath("EmailTemplates/" + tplName);
      }
      string ret = "file not found: " + tplName;
      if (File.Exists(templatePath)) {
        ret = File.ReadAllText(templatePath);
      }
      return ret;
    }

    private String GetHeaderText(StringDictionary args) {
      if (args == null) {
        args = new StringDictionary();
      }
      string header = GetTemplateText("Header.tpl");
      // Add throws ArgumentException if the dictionary already holds %appshortname% or
      // %serviceid%. %serviceid% takes the %username% argument when one is given, and otherwise
      // LS.S("$ServiceId").
      args.Add("%appshortname%", LS.S("$appshortname"));
      if (args.ContainsKey("%username%")) {
        args.Add("%serviceid%", args["%username%"]);
      }
      else {
        args.Add("%serviceid%", LS.S("$ServiceId") );
      }

      header = ProcessTemplate(header, args);
      return header;
    }

    private String ProcessTemplate(string body, StringDictionary d) {
      // StringDictionary stores keys in lower case, so only lower-case placeholders in a template
      // are matched. Keys are applied one after another over the whole text in the dictionary's
      // own order.
      foreach (string key in d.Keys) {
        body = body.Replace(key, d[key]);
      }

      return body;
    }

    public void SendMessage(string subject, string body) {
      ErrorMessage = null;
      
      MailSettings ms = new MailSettings(GO);
      ms.Load();
      // An empty host stops here with an error message, so this method never reaches the
      // configuration-file branch of the private overload.
      if (String.IsNullOrEmpty(ms.Host)) {
        ErrorMessage = "SMTP Host is not set";
        return;
      }
      SendMessage(ms.Host, ms.Port, ms.User, ms.Password, ms.From, ms.ToList, subject, body, ms.DeliveryMethod, ms.IsHtml, ms.UseSSL, ms.CcList, null);
    }

    public void SendMessageToFromAdmin(string email, string subject, string body) {
      ErrorMessage = null;

      // Reads the options saved for the admin service id instead of this instance's own. The
      // recipients are replaced by the single given address, while CC stays as configured.
      MailSettings ms = new MailSettings(GlobalOptions.ReloadWeb(new string[] { "--serviceId:admin" }));
      ms.Load();
      if (String.IsNullOrEmpty(ms.Host)) {
        ErrorMessage = "SMTP Host is not set";
        return;
      }
      // Set Recipients to Email
      ms.ToList.Clear();
      ms.ToList.Add( email );

      SendMessage(ms.Host, ms.Port, ms.User, ms.Password, ms.From, ms.ToList, subject, body, ms.DeliveryMethod, ms.IsHtml, ms.UseSSL, ms.CcList, null);
    }

    private void SendMessage(string host, int port
      , string user, string password, string from
      , List<string> toList, string subject, string messsage
      , SmtpDeliveryMethod deliveryMethod, bool isHtml, bool useSSL
      , List<string> ccList, List<string> atachmentList
      ) {
      ErrorMessage = null;

      SmtpClient client = null;
      MailMessage mail = null;
      try {

        if (String.IsNullOrEmpty(host)) {
          // A parameterless SmtpClient takes its host, port and delivery settings from the
          // application configuration file.
          client = new SmtpClient();
          // Do not need to configure delivery method and credentials 
        }
        else {
          client = new SmtpClient(host);
          client.DeliveryMethod = deliveryMethod;
          client.Port = port;
          client.EnableSsl = useSSL;
          if (!String.IsNullOrEmpty(password)) {
            client.Credentials = new NetworkCredential(user, password);
          }
        }

        mail = new MailMessage();
        // Set FROM
        if (String.IsNullOrEmpty(from)) {
          // An empty From falls back to the user name. A value without "@" throws, and the outer
          // catch turns that into ErrorMessage.
          from = user;
        }
        if (!String.IsNullOrEmpty(from)) {
          if (from.Contains("@")) {
            mail.From = new MailAddress(from);
          }
          else {
            throw new Exception("'SMTP From' field should be in the form <user>@<domain>.");
          }
        }
        // Set SUBJECT
        mail.Subject = subject;
        mail.IsBodyHtml = isHtml;

        // Set Message body (using alternategView to add image to html)
        AlternateView alternateView = AlternateView.CreateAlternateViewFromString(messsage, new System.Net.Mime.ContentType("text/html; charset=UTF-8"));
        LinkedResource logo = new LinkedResource(GetIconPath(), "image/png");
        logo.ContentId = "AppIco";
        alternateView.LinkedResources.Add(logo);
        mail.AlternateViews.Add(alternateView);

        // Set Recipients to
        if (toList != null) {
          // An invalid address makes Add throw; the outer catch records the error and nothing is
          // sent.
          for (int i = 0; i < toList.Count; ++i) {
            if (!String.IsNullOrEmpty(toList[i])) {
              mail.To.Add(toList[i]);
            }
          }
        }

        // Set Recepients CC
        if (ccList != null) {
          for (int i = 0; i < ccList.Count; ++i) {
            if (!String.IsNullOrEmpty(ccList[i])) {
              mail.CC.Add(ccList[i]);
            }
          }
        }

        // Add attachments
        if (atachmentList != null) {
          for (int i = 0; i < atachmentList.Count; ++i) {
            if (!String.IsNullOrEmpty(atachmentList[i])) {
              mail.Attachments.Add(new Attachment(atachmentList[i]));
            }
          }
        }

        // Send message
        try {
          // Errors while sending and errors while building the mail are both reported only through
          // ErrorMessage.
          client.Send(mail);
        }
        catch (Exception ex) {
          ErrorMessage = ex.Message;
        }
      }
      catch (Exception ex) {
        ErrorMessage = ex.Message;
      }
      finally {
        if (mail != null) {
          mail.Dispose();
        }
        if (client != null) {
          client.Dispose();
        }
      }
    }


  }
}
