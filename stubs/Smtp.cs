// Stand-in for the SMTP server of the e-mail settings (the mail server the web applications send
// through), which can't be had here. Built on the SmtpServer package: it listens on
// IXTEREN.Stubs.Configuracao.SmtpHost:SmtpPorta, accepts only SmtpUsuario/SmtpSenha and writes each
// message it receives, as it came (.eml), to the folder SmtpPasta.
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace IXTEREN.Stubs
{
    public static class ServidorSmtp
    {
        private static readonly object Trava = new object();
        private static Task _execucao;

        /// <summary>Starts the server once per process; later calls leave it running.</summary>
        public static void Iniciar()
        {
            lock (Trava)
            {
                if (_execucao != null)
                    return;
                var opcoes = new SmtpServerOptionsBuilder()
                    .ServerName(Configuracao.SmtpHost)
                    .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Parse(Configuracao.SmtpHost), Configuracao.SmtpPorta))
                        .AuthenticationRequired(true).AllowUnsecureAuthentication(true))
                    .Build();
                var servicos = new SmtpServer.ComponentModel.ServiceProvider();
                servicos.Add(new DelegatingUserAuthenticator((usuario, senha) => usuario == Configuracao.SmtpUsuario && senha == Configuracao.SmtpSenha));
                servicos.Add(new Pasta());
                _execucao = new SmtpServer.SmtpServer(opcoes, servicos).StartAsync(CancellationToken.None);
                if (_execucao.IsFaulted)
                    _execucao.GetAwaiter().GetResult();
            }
        }

        private class Pasta : MessageStore
        {
            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
                ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                Directory.CreateDirectory(Configuracao.SmtpPasta);
                var arquivo = Path.Combine(Configuracao.SmtpPasta, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
                await File.WriteAllBytesAsync(arquivo, buffer.ToArray(), cancellationToken);
                return SmtpResponse.Ok;
            }
        }
    }
}
