/*
 * Copies SMTP values from a GlobalOptions object into flat fields used for sending mail. Nothing
 * is filled in until Load runs, so the lists stay null before that call.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using log4net;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync {
  public class MailSettings {
    public string Host { get; set; }
    public int Port { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
    public string From { get; set; }
    public List<string> ToList { get; set; }
    public SmtpDeliveryMethod DeliveryMethod { get; set; }
    public bool IsHtml { get; set; }
    public bool UseSSL { get; set; }
    public List<string> CcList { get; set; }

    private GlobalOptions GO { get; set; }

    private MailSettings() {
    }

    public MailSettings(GlobalOptions go) {
      GO = go;
    }

    private void LoadImpl() {
      // Delivery is always over the network and the body is always marked as HTML, whatever the
      // options say.
      DeliveryMethod = SmtpDeliveryMethod.Network;
      IsHtml = true;

      Host = GO.SmtpHost;
      Port = GO.SmtpPort;
      User = GO.SmtpUser;
      From = GO.SmtpFrom;
      Password = GO.SmtpPassword;
      UseSSL = GO.SmtpSsl;

      string[] l = GO.SmtpTo.Split(new Char[] { ',', ';' });
      ToList = new List<string>();
      for (int i = 0; i < l.Length; ++i) {
        string s = (l[i] ?? "").Trim();
        if (!String.IsNullOrEmpty(s)) {
          ToList.Add(s);
        }
      }

      string[] ccl = GO.SmtpCc.Split(new Char[] { ',', ';' });
      CcList = new List<string>();
      for (int i = 0; i < ccl.Length; ++i) {
        string s = (ccl[i] ?? "").Trim();
        if (!String.IsNullOrEmpty(s)) {
          CcList.Add(s);
        }
      }
    }

    public void Load() {
      LoadImpl();
    }

  }
}
