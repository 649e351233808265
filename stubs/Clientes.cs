// Stand-in for the maker's IXTEREN.Clientes library (the client installation and the products it
// holds), which can't be had here. The client and its products come from IXTEREN.Stubs.Configuracao
// (IXTEREN_CLIENTE, IXTEREN_PRODUTOS); the licence text from IXTEREN_LICENCA.
using System;
using System.Linq;

namespace IXTEREN.Clientes
{
    /// <summary>The maker's products. Names that stand for the same product share its value.</summary>
    public enum ProdutoIXTEREN
    {
        FrontCartao = 1, Cartao = FrontCartao, CARTAO = FrontCartao, FrontDevCartaoConsignado = FrontCartao,
        FrontConsig = 2, Consignado = FrontConsig, CONSIGNADO = FrontConsig, FrontDevConsignado = FrontConsig,
        FrontFgts = 3, FGTS = FrontFgts, FrontDevSaqueFGTS = FrontFgts,
        BackCartao = 4, CARTAO_BACK = BackCartao, BackOfficeCartao = BackCartao,
        BackConsig = 5, BackConsignado = BackConsig, CONSIGNADO_BACK = BackConsig, MotorBackOffice = BackConsig,
        BackFgts = 6, FGTS_BACK = BackFgts, BackOfficeSaqueFGTS = BackFgts,
        AppContabil = 7, Contabil = AppContabil, CONTABIL = AppContabil,
        Acesso = 8,
        Menu = 9,
        ApiRela = 10,
        WsCartao = 11,
        WsConsig = 12,
        WsFgts = 13,
        Comissoes = 14, COMISSÕES = Comissoes,
        ComissoesCartao = 15, ComissoesCartaoConsignado = ComissoesCartao,
        ComissoesConsig = 16, ComissoesConsignado = ComissoesConsig,
        ComissoesFgts = 17, ComissoesSaqueFGTS = ComissoesFgts
    }

    /// <summary>The external APIs a product integrates with.</summary>
    public enum IntegracaoAPI
    {
        Nenhuma = 0,
        Averbadora = 1,
        Bureau = 2,
        Correspondente = 3
    }

    public static class Sigla
    {
        public enum Clientes
        {
            Demonstracao,
            MelraVo
        }

        /// <summary>The client of this installation (setting IXTEREN_CLIENTE).</summary>
        public static Clientes Cliente => Enum.Parse<Clientes>(IXTEREN.Stubs.Configuracao.Cliente, true);
    }

    public static class SiglaExtensions
    {
        /// <summary>True when the client holds the product (setting IXTEREN_PRODUTOS, a comma list; all when unset).</summary>
        public static bool PossuiProduto(this Sigla.Clientes cliente, ProdutoIXTEREN produto)
        {
            var produtos = IXTEREN.Stubs.Configuracao.Ler("IXTEREN_PRODUTOS", string.Empty);
            if (string.IsNullOrWhiteSpace(produtos))
                return true;
            return produtos.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Any(p => Enum.TryParse<ProdutoIXTEREN>(p, true, out var valor) && valor == produto);
        }

        /// <summary>Reports that the client holds a licence, with its text (empty when unset).</summary>
        public static bool PossuiLicenca(this Sigla.Clientes cliente, out string licenca)
        {
            licenca = IXTEREN.Stubs.Configuracao.Licenca;
            return true;
        }

        public static string GetNomeSistema(Sigla.Clientes cliente)
        {
            return cliente == Sigla.Clientes.MelraVo ? "MelraVo" : "Demonstração";
        }
    }
}
