using IXTEREN.Util.Atributos;
using System;

namespace IXTEREN.Acesso.DML.RotasRotina
{
    /// <summary>
    /// Each member pairs a routine code with the web route of its screen through RotaRotina;
    /// numeric values are explicit, so stored or serialized values stay stable if members are
    /// reordered.
    /// </summary>
    [Serializable]
    public enum RotasRotina
    {
        /// <summary>
        /// Parametros Email
        /// </summary>
        [RotaRotina("PREMAIL", "parametros/email")]
        ParametrosEmail = 0,

        /// <summary>
        /// Abertura da tela de controle de acesso
        /// </summary>
        [RotaRotina("PRCADASTROIP", "parametros/ips")]
        CadastroIp = 1,

        /// <summary>
        /// Abertura da tela de parâmetros acesso
        /// </summary>
        [RotaRotina("PRROTINA", "parametros/rotinas")]
        ParametrosJson = 2,

        /// <summary>
        /// PARAMETROS ACESSO DA ROTINA
        /// </summary>
        [RotaRotina("PRPARAMACE", "ParametrosAcesso/index")]
        ParametrosAcesso = 3
    }
}
