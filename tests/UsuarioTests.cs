using System;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Util.Tipos;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class UsuarioTests
    {
        [Fact]
        public void IncluirEConsultarUsuario()
        {
            var bo = new BoUsuario(TipoProduto.EmprestimoConsignado);
            var login = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var codigo = bo.IncluirUsuario(login, "Senha@Forte123".ToSecureString(), "Fulano", "52998224725", new DateTime(1990, 5, 1),
                TipoUsuario.Loja, PerfilUsuario.Operador, new GruposUsuario(), TipoAcessoUsuario.Interno, "f@x.com", 0,
                false, false, "EXT1", false, "ADMIN", new OrigemUsuario(), false);
            Assert.True(codigo > 0);
            var usuario = bo.ConsultarUsuario_Login(login);
            Assert.Equal(codigo, usuario.CodigoUsuario);
            Assert.Equal("Senha@Forte123", usuario.Senha);
        }
    }
}
