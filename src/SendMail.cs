/*
 * Sends one e-mail asynchronously over SMTP and reports the outcome through a callback. Send
 * builds the message and client, starts the send and records the callback in a static map keyed by
 * the client. The completion handler looks the callback up by sender, calls it, removes the entry
 * and disposes both the message and the client.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class SendMail
{
    /// <summary>
    /// Pending sends, one entry per client, kept from Send until completion.
    /// </summary>
    static Dictionary<SmtpClient, Action<bool>> receivers = new Dictionary<SmtpClient, Action<bool>>();
    public static void Send(string pContactMail, string pSubject, string pBody, Action<bool> whenSendFunc)
    {
        Debug.Log("Try send mail");
        MailMessage mail = new MailMessage();

        // Config Emitter / Receiver
        string emitter = "table@mail.example";
        mail.From = new MailAddress(emitter);
        mail.To.Add(pContactMail);

        mail.Subject = pSubject;
        mail.Body = pBody;

        // Create SmtpServer
        SmtpClient smtpServer = new SmtpClient(ConfigurationManager.GetSmtpServer());
        smtpServer.Port = 25;
        smtpServer.Credentials = new NetworkCredential(emitter, "SMTP_PASSWORD");
        smtpServer.EnableSsl = true;

        // Validation SSL
        ServicePointManager.ServerCertificateValidationCallback = delegate (System.Object s,
                                                                            X509Certificate certificate,
                                                                            X509Chain chain,
                                                                            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        };

        // Send
        smtpServer.SendAsync(mail, mail);
        smtpServer.SendCompleted += new SendCompletedEventHandler(SmtpServer_SendCompleted);
        receivers.Add(smtpServer, whenSendFunc);
    }

    static void SmtpServer_SendCompleted(object sender, AsyncCompletedEventArgs e)
    {
        SmtpClient smtp = sender as SmtpClient;
        Debug.Log(e.Error);
        // The callback receives true when the send failed (Error set) and false on success.
        receivers[smtp](e.Error != null);
        receivers.Remove(smtp);
        ((MailMessage)e.UserState).Dispose();
        smtp.Dispose();
    }

}
