/*
 * Sends one file as an e-mail attachment over SMTP without blocking the frame loop. SendEmail
 * reads the settings and builds the message on the calling thread, so configuration and address
 * errors reach onFailed at once. The SMTP exchange then runs in a Task, while a temporary
 * SendWatcher GameObject polls that Task each frame and calls onSent or onFailed from its
 * coroutine. Each call gets its own settings, message, client and watcher, so nothing is shared
 * between sends.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using RentaRa;
using RentaRa.Managers;
using UnityEngine;

/// <summary>
/// Sends a file by e-mail over SMTP with MailKit. The server, account and message texts come from
/// the "Smtp" section of appsettings.json (Host, Port, Security = None / Auto / SslOnConnect /
/// StartTls / StartTlsWhenAvailable, User, Password, From, Subject, Body). The mail is sent on a
/// worker thread; onSent or onFailed is then called on the main thread.
/// </summary>
public static class MailKitEmailer
{
    public static void SendEmail(string to, string attachmentPath, Action onSent, Action onFailed)
    {
        MimeMessage message;
        SmtpSettings settings;
        // Any exception here ends the call before anything is sent: a missing host or sender, an
        // address MailboxAddress.Parse rejects, or an attachment that cannot be read.
        try
        {
            settings = SmtpSettings.Read();
            message = BuildMessage(settings, to, attachmentPath);
        }
        catch (Exception e)
        {
            Debug.LogError("[MailKitEmailer] Email not prepared: " + e.Message);
            onFailed?.Invoke();
            return;
        }

        // Only Send runs off the main thread and it touches no Unity object; the callbacks are
        // left to the watcher's coroutine.
        Task sending = Task.Run(() => Send(settings, message));
        // The watcher survives scene loads, so a send started just before a scene change still
        // reports; it destroys itself once the task has ended.
        SendWatcher watcher = new GameObject(nameof(MailKitEmailer)).AddComponent<SendWatcher>();
        UnityEngine.Object.DontDestroyOnLoad(watcher.gameObject);
        watcher.StartCoroutine(watcher.WaitForSend(sending, onSent, onFailed));
    }

    private static MimeMessage BuildMessage(SmtpSettings settings, string to, string attachmentPath)
    {
        MimeMessage message = new MimeMessage();
        message.From.Add(MailboxAddress.Parse(settings.From));
        message.To.Add(MailboxAddress.Parse(to));
        message.Subject = settings.Subject;

        BodyBuilder body = new BodyBuilder { TextBody = settings.Body };
        body.Attachments.Add(attachmentPath);
        message.Body = body.ToMessageBody();
        return message;
    }

    private static void Send(SmtpSettings settings, MimeMessage message)
    {
        using (SmtpClient client = new SmtpClient())
        {
            // An exception from connecting, authenticating or sending leaves the Task faulted,
            // which the watcher reports as a failure; the using block still disposes the client.
            client.Connect(settings.Host, settings.Port, settings.Security);
            // With no user configured, the server is used without authentication.
            if (!string.IsNullOrEmpty(settings.User))
            {
                client.Authenticate(settings.User, settings.Password);
            }
            client.Send(message);
            client.Disconnect(true);
        }
    }

    private sealed class SmtpSettings
    {
        public string Host;
        public int Port;
        public SecureSocketOptions Security;
        public string User;
        public string Password;
        public string From;
        public string Subject;
        public string Body;

        public static SmtpSettings Read()
        {
            // Missing or unparsable values fall back to port 25 and Security Auto; the enum name
            // is matched case-insensitively, so "starttls" gives StartTls. Password, subject and
            // body default to empty.
            SmtpSettings settings = new SmtpSettings
            {
                Host = AppSettingsLoader.GetAppSetting("Smtp.Host"),
                Port = int.TryParse(AppSettingsLoader.GetAppSetting("Smtp.Port"), out int port) ? port : 25,
                Security = Enum.TryParse(AppSettingsLoader.GetAppSetting("Smtp.Security"), true, out SecureSocketOptions security) ? security : SecureSocketOptions.Auto,
                User = AppSettingsLoader.GetAppSetting("Smtp.User"),
                Password = AppSettingsLoader.GetAppSetting("Smtp.Password") ?? string.Empty,
                From = AppSettingsLoader.GetAppSetting("Smtp.From"),
                Subject = AppSettingsLoader.GetAppSetting("Smtp.Subject") ?? string.Empty,
                Body = AppSettingsLoader.GetAppSetting("Smtp.Body") ?? string.Empty
            };

            if (string.IsNullOrEmpty(settings.Host))
                throw new InvalidOperationException("no SMTP server (Smtp.Host in " + StaticStrings.appSettingsFileName + ")");
            // Without an explicit From, the account name becomes the sender, so settings with only
            // User still give a sender address.
            if (string.IsNullOrEmpty(settings.From))
                settings.From = settings.User;
            if (string.IsNullOrEmpty(settings.From))
                throw new InvalidOperationException("no sender address (Smtp.From in " + StaticStrings.appSettingsFileName + ")");
            return settings;
        }
    }

    private sealed class SendWatcher : MonoBehaviour
    {
        public IEnumerator WaitForSend(Task sending, Action onSent, Action onFailed)
        {
            while (!sending.IsCompleted)
                yield return null;

            // Faulted and canceled tasks both take the failure branch; GetBaseException unwraps
            // the AggregateException down to the SMTP error.
            if (sending.Status == TaskStatus.RanToCompletion)
            {
                onSent?.Invoke();
            }
            else
            {
                Debug.LogError("[MailKitEmailer] Email not sent: " + sending.Exception?.GetBaseException().Message);
                onFailed?.Invoke();
            }
            Destroy(gameObject);
        }
    }
}
