// Stand-in for the maker's IXTEREN.Padrao library (exceptions, DI markers, environment settings,
// routines), which can't be had here. Only the members the project calls.
using System;
using System.Collections.Generic;

namespace IXTEREN.Padrao.Exceptions
{
    public class BaseIxterenException : Exception
    {
        public BaseIxterenException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public class MsgWarningException : BaseIxterenException
    {
        public MsgWarningException(string message, params object[] args)
            : base(args == null || args.Length == 0 ? message : string.Format(message, args)) { }
    }

    public class MsgErroException : BaseIxterenException
    {
        public MsgErroException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public class NotFoundException : BaseIxterenException
    {
        public NotFoundException(string message) : base(message) { }
    }

    public class InternalServerErrorException : BaseIxterenException
    {
        public InternalServerErrorException(string message) : base(message) { }
    }
}

namespace IXTEREN.Padrao.Interfaces
{
    /// <summary>Marks a service registered with a scoped lifetime.</summary>
    public interface IScoped { }

    /// <summary>Marks a service registered with a transient lifetime.</summary>
    public interface ITransient { }

    public interface IRotina
    {
        string NomeSistema { get; set; }
        string NomeRotina { get; set; }
        string DescricaoRotina { get; set; }
        string DescricaoMenu { get; set; }
        string Nivel { get; set; }
    }

    /// <summary>Implemented by what exports its records as a CSV data set.</summary>
    public interface IExtrairDadosCSV
    {
        System.Data.DataSet GetDataSetToCSV(string pLoginUsuario);
    }

    /// <summary>One API log rule: the endpoint and its log level.</summary>
    public interface IRegraLogApi
    {
        string Endpoint { get; set; }
        int Nivel { get; set; }
    }

    /// <summary>An origin of the hosting web application, with its document (CPF/CNPJ).</summary>
    public interface IOrigem
    {
        string DocumentoId { get; }
    }

    /// <summary>Origins of one product and user type; the web application hands these in.</summary>
    public interface IOrigemService
    {
        IOrigem ConsultarCodigo(int codigo);
    }

    /// <summary>Web addresses of the products in this environment.</summary>
    public interface IConfigAmbiente
    {
        string UrlAcesso { get; set; }
        string UrlMenu { get; set; }
        string UrlFrontCartao { get; set; }
        string UrlFrontConsig { get; set; }
        string UrlFrontFgts { get; set; }
        string UrlBackCartao { get; set; }
        string UrlBackConsig { get; set; }
        string UrlBackFgts { get; set; }
        string UrlAppContabil { get; set; }
        string UrlAppComissoes { get; set; }
        string UrlComissoesCartao { get; set; }
        string UrlComissoesConsig { get; set; }
        string UrlComissoesFgts { get; set; }
        string UrlApiRela { get; set; }
        string UrlWsCartao { get; set; }
        string UrlWsConsig { get; set; }
        string UrlWsFgts { get; set; }
        string URL_FrontCartao { get; set; }
        string URL_FrontConsig { get; set; }
        string URL_FrontFGTS { get; set; }
        string URL_BackOfficeCartao { get; set; }
        string URL_BackOfficeConsig { get; set; }
        string URL_BackOfficeFGTS { get; set; }
        string URL_Contabil { get; set; }
        string URL_Comissoes { get; set; }
        string URL_WebApiRela { get; set; }
    }
}

namespace IXTEREN.Padrao.Modelos
{
    /// <summary>The application's settings section, bound through IOptions.</summary>
    public class BaseAppSettings : IXTEREN.Padrao.Interfaces.IConfigAmbiente
    {
        public string Ambiente { get; set; }
        public int Produto { get; set; }
        public string UrlAcesso { get; set; }
        public string UrlMenu { get; set; }
        public string UrlFrontCartao { get; set; }
        public string UrlFrontConsig { get; set; }
        public string UrlFrontFgts { get; set; }
        public string UrlBackCartao { get; set; }
        public string UrlBackConsig { get; set; }
        public string UrlBackFgts { get; set; }
        public string UrlAppContabil { get; set; }
        public string UrlAppComissoes { get; set; }
        public string UrlComissoesCartao { get; set; }
        public string UrlComissoesConsig { get; set; }
        public string UrlComissoesFgts { get; set; }
        public string UrlApiRela { get; set; }
        public string UrlWsCartao { get; set; }
        public string UrlWsConsig { get; set; }
        public string UrlWsFgts { get; set; }
        public string URL_FrontCartao { get; set; }
        public string URL_FrontConsig { get; set; }
        public string URL_FrontFGTS { get; set; }
        public string URL_BackOfficeCartao { get; set; }
        public string URL_BackOfficeConsig { get; set; }
        public string URL_BackOfficeFGTS { get; set; }
        public string URL_Contabil { get; set; }
        public string URL_Comissoes { get; set; }
        public string URL_WebApiRela { get; set; }
    }
}

namespace IXTEREN.Padrao.DML
{
    public class Rotina : IXTEREN.Padrao.Interfaces.IRotina
    {
        public string NomeSistema { get; set; }
        public string NomeRotina { get; set; }
        public string DescricaoRotina { get; set; }
        public string DescricaoMenu { get; set; }
        public string Nivel { get; set; }
    }

    public class Rotinas : List<Rotina> { }
}

namespace IXTEREN.Padrao.Log
{
    public class RegraLogApi : IXTEREN.Padrao.Interfaces.IRegraLogApi
    {
        public string Endpoint { get; set; }
        public int Nivel { get; set; }
    }
}
