// Stand-in for the outside mail server that SendMail sends to (config.json's "smtp_server"): an SMTP server on
// 127.0.0.1:25, on the SmtpServer package. It offers STARTTLS with its own throwaway certificate for localhost
// (localhost.pem, localhost.key; the kiosk trusts it through SSL_CERT_FILE), accepts any login, and writes each
// message it accepts, as received, to a file of its folder: Mails/ in the working directory, or the folder given.
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

public class MailServer : MessageStore
{
    readonly string folder;

    MailServer(string folder)
    {
        this.folder = folder;
    }

    static void Main(string[] args)
    {
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "Mails");
        Task server = Start(folder);
        Console.WriteLine("Mail server on 127.0.0.1:25, mails written to " + folder);
        server.Wait();
    }

    // Listens until the token is cancelled; the task ends with it.
    public static Task Start(string folder, CancellationToken token = default)
    {
        Directory.CreateDirectory(folder);
        string dir = AppContext.BaseDirectory;
        X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(Path.Combine(dir, "localhost.pem"), Path.Combine(dir, "localhost.key"));
        ISmtpServerOptions options = new SmtpServerOptionsBuilder()
            .ServerName("localhost")
            .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, 25)).Certificate(certificate))
            .Build();
        ServiceProvider services = new ServiceProvider();
        services.Add(new MailServer(folder));
        services.Add(new DelegatingUserAuthenticator((user, password) => true));
        return new SmtpServer.SmtpServer(options, services).StartAsync(token);
    }

    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString("N") + ".eml");
        await File.WriteAllBytesAsync(file, buffer.ToArray(), cancellationToken);
        return SmtpResponse.Ok;
    }
}
