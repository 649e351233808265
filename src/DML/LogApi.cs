using System;
using System.Collections.Generic;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// Evento de chamada de API registrado no Log API, com os payloads de requisição e resposta.
    /// </summary>
    public class EventoLogApi
    {
        public long Id { get; set; }
        public Guid CorrelationId { get; set; }
        public string ApplicationId { get; set; }
        public string RuleKey { get; set; }
        public string Escopo { get; set; }
        public string Metodo { get; set; }
        public string Endpoint { get; set; }
        public DateTimeOffset DataInicioUtc { get; set; }
        public DateTimeOffset? DataConclusaoUtc { get; set; }
        public int? StatusCode { get; set; }
        public long? NumeroProposta { get; set; }
        public string Usuario { get; set; }
        public string TipoErro { get; set; }
        public string MensagemErro { get; set; }
        public PayloadEventoLogApi PayloadRequisicao { get; set; }
        public PayloadEventoLogApi PayloadResposta { get; set; }
    }

    /// <summary>
    /// Conteúdo preservado de um payload do evento, com o tamanho original e o hash SHA-256.
    /// </summary>
    public class PayloadEventoLogApi
    {
        public string Conteudo { get; set; }
        public int TamanhoOriginal { get; set; }
        public bool Truncado { get; set; }
        public string Sha256 { get; set; }
    }

    public class FiltroEventoLogApi
    {
        public DateTimeOffset DataInicioUtc { get; set; }
        public DateTimeOffset DataFinalUtc { get; set; }
        public string ApplicationId { get; set; }
        public string RuleKey { get; set; }
        public string Endpoint { get; set; }
        public long? NumeroProposta { get; set; }
        public int? StatusCode { get; set; }
        public int Limite { get; set; }
    }

    public class ResultadoInclusaoEventoLogApi
    {
        public long Id { get; set; }
        /// <summary>
        /// Indica que o evento já existia para a correlação informada e não foi incluído novamente.
        /// </summary>
        public bool JaExistente { get; set; }
    }

    /// <summary>
    /// Catálogo de regras de Log API e a versão da configuração de níveis.
    /// </summary>
    public class CatalogoLogApi
    {
        public List<RegraCatalogoLogApi> Regras { get; set; } = new List<RegraCatalogoLogApi>();
        public long VersaoConfiguracao { get; set; }
        public DateTime? DataAlteracaoConfiguracao { get; set; }
    }

    /// <summary>
    /// Regra armazenada no catálogo. Status "A" indica regra ativa e "O" regra obsoleta.
    /// </summary>
    public class RegraCatalogoLogApi
    {
        public string ApplicationId { get; set; }
        public string RuleKey { get; set; }
        public bool ChaveInferida { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string Parceiro { get; set; }
        public string Grupo { get; set; }
        public string AssemblyName { get; set; }
        public string TipoDeclarante { get; set; }
        public string Metodo { get; set; }
        public string Origem { get; set; }
        public string Status { get; set; }
        public int Nivel { get; set; }
        public long VersaoConfiguracao { get; set; }
        public string VersaoCatalogo { get; set; }
        public string HashCatalogo { get; set; }
        public List<string> Aliases { get; set; } = new List<string>();
        public List<int> Produtos { get; set; } = new List<int>();
        public List<int> Integracoes { get; set; } = new List<int>();
    }

    /// <summary>
    /// Regra declarada pela aplicação na publicação do catálogo.
    /// </summary>
    public class RegraPublicadaLogApi
    {
        public string RuleKey { get; set; }
        public bool ChaveInferida { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string Parceiro { get; set; }
        public string Grupo { get; set; }
        public string AssemblyName { get; set; }
        public string TipoDeclarante { get; set; }
        public string Metodo { get; set; }
        public int Origem { get; set; }
        public List<string> Aliases { get; set; } = new List<string>();
        public List<int> Produtos { get; set; } = new List<int>();
        public List<int> Integracoes { get; set; } = new List<int>();
    }

    public class PublicacaoCatalogoLogApi
    {
        public string ApplicationId { get; set; }
        public string VersaoCatalogo { get; set; }
        public string HashCatalogo { get; set; }
        public List<RegraPublicadaLogApi> Regras { get; set; } = new List<RegraPublicadaLogApi>();
    }

    public class ResultadoSincronizacaoCatalogoLogApi
    {
        public bool MetadadosAplicacaoAtualizados { get; set; }
        public int Incluidas { get; set; }
        public int Atualizadas { get; set; }
        public int Reativadas { get; set; }
        public int Obsoletas { get; set; }
        public int Mantidas { get; set; }

        /// <summary>
        /// Indica se a sincronização alterou o catálogo: regras incluídas, atualizadas, reativadas
        /// ou obsoletas, ou mudança na versão ou no hash do catálogo. Regras mantidas não contam.
        /// </summary>
        public bool Alterado
        {
            get
            {
                return MetadadosAplicacaoAtualizados ||
                    Incluidas > 0 ||
                    Atualizadas > 0 ||
                    Reativadas > 0 ||
                    Obsoletas > 0;
            }
        }
    }

    public interface ILogWebHookModel
    {
        int IDRequisicao { get; set; }
        int NumeroProposta { get; set; }
        string EndPoint { get; set; }
        DateTime DataRequisicao { get; set; }
        string Body { get; set; }
    }

    /// <summary>
    /// Registro de log de WebHook consultado pelo id da requisição.
    /// </summary>
    public class LogWebHook : ILogWebHookModel
    {
        public int IDRequisicao { get; set; }
        public int NumeroProposta { get; set; }
        public string EndPoint { get; set; }
        public DateTime DataRequisicao { get; set; }
        public string Body { get; set; }
    }
}
