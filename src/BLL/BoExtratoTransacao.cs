/*
 * Records and reads transaction extract entries for the product chosen at construction, creating a
 * new DispatcherExtratoTransacao for each call.
 */
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.BLL
{
    public class BoExtratoTransacao
    {
        private TipoProduto _tipoAcessoProduto;

        public BoExtratoTransacao(TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
        }

        public int IncluirExtratoTransacao(string pIP, int pCodUsuario, RotinaTransacao pRotinaTransacao)
        {
            // Copies the IP, user code and routine into a new ExtratoTransacao and returns the int
            // the dispatcher gives back; nothing is validated here.
            ExtratoTransacao lExtratoTransacao = new ExtratoTransacao();
            lExtratoTransacao.IP = pIP;
            lExtratoTransacao.CodigoUsuario = pCodUsuario;
            lExtratoTransacao.Rotina = pRotinaTransacao;

            return new DispatcherExtratoTransacao(_tipoAcessoProduto).IncluirExtratoTransacao(lExtratoTransacao);

        }

        public ExtratoTransacao ConsultarExtratoTransacao(int pID)
        {
            return new DispatcherExtratoTransacao(_tipoAcessoProduto).ConsultarExtratoTransacao(pID);
        }
    }
}
