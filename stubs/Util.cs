// Stand-in for the maker's IXTEREN.Util library (password encryption, enum and text helpers,
// CPF/CNPJ check digits, DataSet/DataRow helpers, base records), which can't be had here.
// Only the members the project calls; settings come from IXTEREN.Stubs.Configuracao.
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace IXTEREN.Util
{
    public interface ICriptografia
    {
        string Criptografar(string texto);
        string Descriptografar(string textoCriptografado);
    }

    public static class FactoryUtil
    {
        public static ICriptografia CreateCriptografia(string algoritmo)
        {
            if (algoritmo != "3DES")
                throw new NotSupportedException("Algoritmo de criptografia não suportado: " + algoritmo);
            return new Criptografia3DES(IXTEREN.Stubs.Configuracao.Chave3DES);
        }
    }

    /// <summary>TripleDES (CBC, PKCS7) with a 24-byte key and IV derived from the configured key.</summary>
    internal sealed class Criptografia3DES : ICriptografia
    {
        private readonly byte[] _chave;
        private readonly byte[] _iv;

        public Criptografia3DES(string chave)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(chave));
            _chave = hash.Take(24).ToArray();
            _iv = hash.Skip(24).Take(8).ToArray();
        }

        public string Criptografar(string texto)
        {
            using var des = TripleDES.Create();
            des.Key = _chave;
            return Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(texto ?? string.Empty), _iv));
        }

        public string Descriptografar(string textoCriptografado)
        {
            using var des = TripleDES.Create();
            des.Key = _chave;
            return Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String(textoCriptografado), _iv));
        }
    }

    /// <summary>A user's password: set in plain text (aSenha) or encrypted (SenhaCripyt).</summary>
    public class UsuSenhaBase
    {
        private readonly ICriptografia _criptografia;

        public UsuSenhaBase(ICriptografia criptografia)
        {
            _criptografia = criptografia;
        }

        public string aUsuario { get; set; }

        public string SenhaCripyt { get; set; }

        public string aSenha
        {
            set { SenhaCripyt = string.IsNullOrEmpty(value) ? string.Empty : _criptografia.Criptografar(value); }
        }

        public string Senha()
        {
            return string.IsNullOrEmpty(SenhaCripyt) ? string.Empty : _criptografia.Descriptografar(SenhaCripyt);
        }
    }

    /// <summary>Who created and last changed a record, and when.</summary>
    public class BaseCadastro
    {
        public DateTime DataDeCadastro { get; set; }
        public string UsuarioInclusao { get; set; }
        public DateTime DataDeAlteracao { get; set; }
        public string UsuarioAlteracao { get; set; }
    }

    public static class Caracter
    {
        /// <summary>The text left-padded with zeros to the length.</summary>
        public static string StrZ(string valor, int tamanho)
        {
            return (valor ?? string.Empty).Trim().PadLeft(tamanho, '0');
        }
    }

    public static class Constantes
    {
        public const string CondicaoSim = "S";
    }

    public static class EnumUtil
    {
        /// <summary>The member of enumType whose [DefaultValue] equals valor (compared as text).</summary>
        public static object GetEnumByDefaultValue(object valor, Type enumType)
        {
            foreach (var campo in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var atributo = campo.GetCustomAttribute<DefaultValueAttribute>();
                if (atributo != null && Convert.ToString(atributo.Value) == Convert.ToString(valor))
                    return campo.GetValue(null);
            }
            throw new ArgumentException($"Valor '{valor}' não encontrado em {enumType.Name}.");
        }
    }

    public static class CpfCNPJ
    {
        public enum TipoCPFCNPJ { CPF, CNPJ }

        /// <summary>True when the number's check digits are right for a CPF (11 digits) or CNPJ (14).</summary>
        public static bool ValidaCpfCNPJ(TipoCPFCNPJ tipo, double numero)
        {
            var digitos = ((long)numero).ToString().PadLeft(tipo == TipoCPFCNPJ.CPF ? 11 : 14, '0');
            if (digitos.Length != (tipo == TipoCPFCNPJ.CPF ? 11 : 14) || digitos.Distinct().Count() == 1)
                return false;
            var pesos = tipo == TipoCPFCNPJ.CPF
                ? new[] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 }
                : new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            for (int n = digitos.Length - 2; n < digitos.Length; n++)
            {
                var offset = pesos.Length - n;
                int soma = 0;
                for (int i = 0; i < n; i++)
                    soma += (digitos[i] - '0') * pesos[offset + i];
                var resto = soma % 11;
                var dv = resto < 2 ? 0 : 11 - resto;
                if (digitos[n] - '0' != dv)
                    return false;
            }
            return true;
        }
    }
}

namespace IXTEREN.Util.Helpers
{
    public static class SecureStringExtensions
    {
        public static string ToPlainString(this SecureString valor)
        {
            if (valor == null)
                return null;
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(valor);
            try { return Marshal.PtrToStringUni(ptr); }
            finally { Marshal.ZeroFreeGlobalAllocUnicode(ptr); }
        }

        public static string OnlyNumber(this string valor)
        {
            return new string((valor ?? string.Empty).Where(char.IsDigit).ToArray());
        }
    }
}

namespace IXTEREN.Util.Tipos
{
    public static class TiposExtensions
    {
        public static SecureString ToSecureString(this string valor)
        {
            var seguro = new SecureString();
            foreach (var c in valor ?? string.Empty)
                seguro.AppendChar(c);
            seguro.MakeReadOnly();
            return seguro;
        }

        /// <summary>The [DefaultValue] of an enum member, else its name.</summary>
        public static object ToDefaultValue(this Enum valor)
        {
            var campo = valor.GetType().GetField(valor.ToString());
            return campo?.GetCustomAttribute<DefaultValueAttribute>()?.Value ?? valor.ToString();
        }

        /// <summary>The [Description] of an enum member, else its name.</summary>
        public static string ToDescription(this Enum valor)
        {
            var campo = valor.GetType().GetField(valor.ToString());
            return campo?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? valor.ToString();
        }
    }
}

namespace IXTEREN.Util.DAL
{
    public static class DataExtensions
    {
        public static bool TemRegistros(this DataSet ds)
        {
            return ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0;
        }

        public static bool ExisteCampo(this DataRow dr, string campo)
        {
            return dr.Table.Columns.Contains(campo);
        }

        public static int FieldToInt(this DataRow dr, string campo)
        {
            return dr[campo] == DBNull.Value ? 0 : Convert.ToInt32(dr[campo]);
        }

        public static string FieldToString(this DataRow dr, string campo)
        {
            return dr[campo] == DBNull.Value ? string.Empty : Convert.ToString(dr[campo]);
        }

        public static DateTime FieldToDateTime(this DataRow dr, string campo)
        {
            return dr[campo] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(dr[campo]);
        }
    }
}

namespace IXTEREN.Util.DML
{
    /// <summary>One parameter of a routine, as the maker's systems declare it.</summary>
    public class ParametrosRotina
    {
        public string NomeRotina { get; set; }
        public int Sequencial { get; set; }
        public string NomeParametro { get; set; }
        public string DescricaoParametro { get; set; }
        public TiposSistema SistemaParametro { get; set; }
    }

    /// <summary>The maker's systems.</summary>
    public enum TiposSistema
    {
        Acesso,
        Consignado,
        Cartao,
        Fgts,
        BackOffice,
        Comissoes,
        Contabil
    }
}

namespace IXTEREN.Util.Atributos
{
    /// <summary>Pairs a routine code with the web route of its screen.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RotaRotinaAttribute : Attribute
    {
        public RotaRotinaAttribute(string rotina, string rota)
        {
            Rotina = rotina;
            Rota = rota;
        }

        public string Rotina { get; }
        public string Rota { get; }
    }
}
