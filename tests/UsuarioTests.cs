using IXTEREN.Acesso.BLL;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class UsuarioTests
    {
        [Fact]
        public void IncluirEConsultarUsuario()
        {
            var login = Dados.NovoLogin();
            var codigo = Dados.IncluirUsuario(TipoProduto.EmprestimoConsignado, login);

            var usuario = new BoUsuario(TipoProduto.EmprestimoConsignado).ConsultarUsuario_Login(login);

            Assert.True(codigo > 0);
            Assert.Equal(codigo, usuario.CodigoUsuario);
            Assert.Equal(Dados.SenhaValida, usuario.Senha);
        }
    }
}
