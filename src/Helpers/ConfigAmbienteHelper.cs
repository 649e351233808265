/*
 * Resolves the base URL of one product from the environment configuration, as an extension method
 * on IConfigAmbiente. Most products read a newer-named property first and fall back to an
 * older-named one. A single switch holds the whole mapping.
 */
namespace IXTEREN.Acesso.Helpers
{
    public static class ConfigAmbienteHelper
    {
        /// <summary>
        /// Enum aliases share their product's value, so ProdutoIXTEREN.Cartao lands in the
        /// FrontCartao case and BackOfficeFGTS in BackFgts. The ?? fallback applies only when the
        /// newer property is null; an empty newer value is returned as it stands.
        /// </summary>
        public static string GetUrlProduto(this IXTEREN.Padrao.Interfaces.IConfigAmbiente configAmbiente, IXTEREN.Clientes.ProdutoIXTEREN produtoIXTEREN)
        {
            switch (produtoIXTEREN)
            {
                case IXTEREN.Clientes.ProdutoIXTEREN.FrontCartao:
                    return configAmbiente.UrlFrontCartao ?? configAmbiente.URL_FrontCartao;
                case IXTEREN.Clientes.ProdutoIXTEREN.FrontConsig:
                    return configAmbiente.UrlFrontConsig ?? configAmbiente.URL_FrontConsig;
                case IXTEREN.Clientes.ProdutoIXTEREN.FrontFgts:
                    return configAmbiente.UrlFrontFgts ?? configAmbiente.URL_FrontFGTS;
                case IXTEREN.Clientes.ProdutoIXTEREN.BackCartao:
                    return configAmbiente.UrlBackCartao ?? configAmbiente.URL_BackOfficeCartao;
                case IXTEREN.Clientes.ProdutoIXTEREN.BackConsig:
                    return configAmbiente.UrlBackConsig ?? configAmbiente.URL_BackOfficeConsig;
                case IXTEREN.Clientes.ProdutoIXTEREN.BackFgts:
                    return configAmbiente.UrlBackFgts ?? configAmbiente.URL_BackOfficeFGTS;
                case IXTEREN.Clientes.ProdutoIXTEREN.AppContabil:
                    return configAmbiente.UrlAppContabil ?? configAmbiente.URL_Contabil;
                // Acesso, Menu and the three Ws products read one property with no fallback, so an
                // unset value comes back null.
                case IXTEREN.Clientes.ProdutoIXTEREN.Acesso:
                    return configAmbiente.UrlAcesso;
                case IXTEREN.Clientes.ProdutoIXTEREN.Menu:
                    return configAmbiente.UrlMenu;
                case IXTEREN.Clientes.ProdutoIXTEREN.ApiRela:
                    return configAmbiente.UrlApiRela ?? configAmbiente.URL_WebApiRela;
                case IXTEREN.Clientes.ProdutoIXTEREN.WsCartao:
                    return configAmbiente.UrlWsCartao;
                case IXTEREN.Clientes.ProdutoIXTEREN.WsConsig:
                    return configAmbiente.UrlWsConsig;
                // Comissoes reads only the older shared property. That same property is the
                // fallback for the three product-specific commission cases below when their own
                // property is null.
                case IXTEREN.Clientes.ProdutoIXTEREN.Comissoes:
                    return configAmbiente.URL_Comissoes;
                case IXTEREN.Clientes.ProdutoIXTEREN.ComissoesCartao:
                    return configAmbiente.UrlComissoesCartao ?? configAmbiente.URL_Comissoes;
                case IXTEREN.Clientes.ProdutoIXTEREN.ComissoesConsig:
                    return configAmbiente.UrlComissoesConsig ?? configAmbiente.URL_Comissoes;
                case IXTEREN.Clientes.ProdutoIXTEREN.ComissoesFgts:
                    return configAmbiente.UrlComissoesFgts ?? configAmbiente.URL_Comissoes;
                case IXTEREN.Clientes.ProdutoIXTEREN.WsFgts:
                    return configAmbiente.UrlWsFgts;
                // Reached only by a value outside the enum, such as (ProdutoIXTEREN)0, because
                // every named product has a case above.
                default:
                    return string.Empty;
            }
        }
    }
}
