/*
 * Starts dovecot and postfix as child processes on loopback, each from configuration written into
 * a fresh temp folder, and waits until their IMAP, LMTP and SMTP ports accept connections. The
 * test classes of the mail collection share one instance. Mail sent to the SMTP port for
 * example.test goes through LMTP into dovecot's maildir and can be read back over IMAP. Output
 * lines from both processes are gathered into Log, which failure messages print. Dispose stops
 * postfix, kills whatever still runs and deletes the folder.
 */
using System.Diagnostics;
using System.Net.Sockets;
using Xunit;

namespace Mimerex.Service.Tests;

/// <summary>
/// Debian's mail servers on 127.0.0.1, started here with configuration files written into a temp
/// folder (nothing of /etc/dovecot or /etc/postfix is read): dovecot serves IMAP (ImapPort) and
/// delivers into its mailboxes over LMTP (LmtpPort); postfix takes SMTP (SmtpPort) and hands mail
/// for example.test to dovecot's LMTP. Any user of example.test logs in with Password.
/// Needs the packages dovecot-imapd, dovecot-lmtpd and postfix, and root (postfix's master and
/// dovecot's login processes switch to their own system users).
/// </summary>
public sealed class MailServers : IDisposable
{
    public const string Host = "127.0.0.1";
    public const int ImapPort = 5261;
    public const int LmtpPort = 5263;
    public const int SmtpPort = 5264;
    public const string Password = "secret";

    /// <summary>
    /// A random eight-character suffix keeps the folders of separate runs apart; the generated
    /// configuration, state and mail store all lie under this folder.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "mimerex-mail-" + Guid.NewGuid().ToString("N")[..8]);
    private readonly Process dovecot;
    private readonly Process postfix;

    public MailServers()
    {
        Directory.CreateDirectory(folder);
        var mail = Directory.CreateDirectory(Path.Combine(folder, "mail")).FullName;
        // The mailboxes are written by the dovecot user named in the userdb below, so that user
        // must be able to create folders in this directory, which the test's own user created.
        File.SetUnixFileMode(mail, (UnixFileMode)0x1FF);

        // %u expands to the login name, so each address gets its own maildir under the mail
        // folder. Setting port 0 on the imaps listener leaves only plain IMAP open.
        File.WriteAllText(Path.Combine(folder, "dovecot.conf"), $$"""
            base_dir = {{folder}}/dovecot-run
            state_dir = {{folder}}/dovecot-state
            log_path = /dev/stderr
            protocols = imap lmtp
            listen = {{Host}}
            hostname = localhost
            default_internal_user = dovecot
            default_internal_group = dovecot
            default_login_user = dovenull
            first_valid_uid = 1
            ssl = no
            disable_plaintext_auth = no
            auth_mechanisms = plain login
            mail_location = maildir:{{mail}}/%u
            passdb {
              driver = static
              args = password={{Password}}
            }
            userdb {
              driver = static
              args = uid=dovecot gid=dovecot home={{mail}}/%u
            }
            service imap-login {
              inet_listener imap {
                address = {{Host}}
                port = {{ImapPort}}
              }
              inet_listener imaps {
                port = 0
              }
            }
            service lmtp {
              inet_listener lmtp {
                address = {{Host}}
                port = {{LmtpPort}}
              }
              unix_listener lmtp {
                mode = 0600
              }
            }
            """);

        var postfixFolder = Directory.CreateDirectory(Path.Combine(folder, "postfix")).FullName;
        Directory.CreateDirectory(Path.Combine(postfixFolder, "queue"));
        var data = Directory.CreateDirectory(Path.Combine(postfixFolder, "data")).FullName;
        // mydestination is empty and example.test is a virtual mailbox domain, so postfix delivers
        // nothing locally and hands mail for that domain to dovecot's LMTP port. mynetworks
        // together with permit_mynetworks lets loopback clients send without logging in.
        File.WriteAllText(Path.Combine(postfixFolder, "main.cf"), $"""
            compatibility_level = 3.6
            queue_directory = {postfixFolder}/queue
            data_directory = {data}
            meta_directory = /etc/postfix
            shlib_directory = /usr/lib/postfix
            daemon_directory = /usr/lib/postfix/sbin
            command_directory = /usr/sbin
            mail_owner = postfix
            setgid_group = postdrop
            myhostname = localhost
            mydomain = localdomain
            myorigin = localhost
            inet_interfaces = {Host}
            inet_protocols = ipv4
            mydestination =
            mynetworks = 127.0.0.0/8
            relayhost =
            virtual_mailbox_domains = example.test
            virtual_transport = lmtp:inet:{Host}:{LmtpPort}
            smtpd_relay_restrictions = permit_mynetworks, reject
            maillog_file = /dev/stdout
            alias_maps =
            alias_database =
            smtputf8_enable = no

            """);
        // Only the smtpd entry listens on the network, bound to Host and SmtpPort; the other
        // entries are postfix's internal unix-socket services.
        File.WriteAllText(Path.Combine(postfixFolder, "master.cf"), $"""
            {Host}:{SmtpPort} inet n - n - - smtpd
            pickup    unix  n - n 60 1 pickup
            cleanup   unix  n - n - 0 cleanup
            qmgr      unix  n - n 300 1 qmgr
            rewrite   unix  - - n - - trivial-rewrite
            bounce    unix  - - n - 0 bounce
            defer     unix  - - n - 0 bounce
            trace     unix  - - n - 0 bounce
            verify    unix  - - n - 1 verify
            flush     unix  n - n 1000? 0 flush
            proxymap  unix  - - n - - proxymap
            smtp      unix  - - n - - smtp
            relay     unix  - - n - - smtp
            showq     unix  n - n - - showq
            error     unix  - - n - - error
            retry     unix  - - n - - error
            discard   unix  - - n - - discard
            lmtp      unix  - - n - - lmtp
            anvil     unix  - - n - 1 anvil
            scache    unix  - - n - 1 scache
            postlog   unix-dgram n - n - 1 postlogd

            """);
        // postfix's master keeps its lock file in the data folder, owned by its mail owner.
        Run("chown", "postfix", data);

        // Both servers are started before any wait so they come up side by side; -F and start-fg
        // keep each one in the foreground as the tracked child process.
        dovecot = Start("/usr/sbin/dovecot", "-F", "-c", Path.Combine(folder, "dovecot.conf"));
        postfix = Start("/usr/sbin/postfix", "-c", postfixFolder, "start-fg");
        WaitFor(ImapPort, dovecot);
        WaitFor(LmtpPort, dovecot);
        WaitFor(SmtpPort, postfix);
    }

    /// <summary>
    /// Filled by output handlers on other threads, so each add takes the list's lock.
    /// </summary>
    public List<string> Log { get; } = new();

    private Process Start(string file, params string[] args)
    {
        if (!File.Exists(file))
            throw new InvalidOperationException($"{file} is not installed (apt-get install -y dovecot-imapd dovecot-lmtpd postfix).");
        var info = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        var process = Process.Start(info)!;
        // A null Data value marks the end of the stream and is skipped.
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (Log) Log.Add(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (Log) Log.Add(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    private static void Run(string file, params string[] args)
    {
        var info = new ProcessStartInfo(file) { UseShellExecute = false };
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        process.WaitForExit();
    }

    /// <summary>
    /// Tries a TCP connect every 200 ms for up to 30 s and returns on the first success. An exited
    /// dovecot ends the wait early, but an exited postfix process does not, so postfix keeps being
    /// polled until the deadline. Both failure paths throw with everything logged so far.
    /// </summary>
    private void WaitFor(int port, Process server)
    {
        for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until; Thread.Sleep(200))
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(Host, port);
                return;
            }
            catch (SocketException)
            {
                if (server.HasExited && server != postfix)
                    break;
            }
        }
        throw new InvalidOperationException($"Nothing answers on {Host}:{port}: " + string.Join(Environment.NewLine, Log));
    }

    public void Dispose()
    {
        // postfix is first asked to stop through its own command with the same configuration
        // folder. Whichever process is still running is then killed along with its child tree, and
        // InvalidOperationException is ignored.
        Run("/usr/sbin/postfix", "-c", Path.Combine(folder, "postfix"), "stop");
        foreach (var process in new[] { postfix, dovecot })
        {
            try { if (!process.HasExited) { process.Kill(true); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            process.Dispose();
        }
        // I/O and permission errors while deleting are ignored, so Dispose does not throw.
        try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}

/// <summary>
/// Test classes marked with the mail collection share one MailServers, created before the first of
/// them runs and disposed after the last; xUnit runs the classes of one collection one after
/// another.
/// </summary>
[CollectionDefinition("mail")]
public class MailCollection : ICollectionFixture<MailServers>
{
}
