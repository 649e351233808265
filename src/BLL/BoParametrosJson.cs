/*
 * Stores routine parameters as Base64-encoded JSON and reads them back as typed objects. Reading
 * goes through every record of the routine and returns the first that decodes, passes the field
 * check and deserializes. Any failure is logged and the next record is tried, and default(T) comes
 * back when none succeeds. Writing checks the JSON, turns null values into empty strings,
 * re-encodes the data and hands it to the dispatcher.
 */
using IXTEREN.Acesso.DAL.Dispatchers.ParametrosRotina;
using IXTEREN.Acesso.DML.Interfaces;
using static IXTEREN.Acesso.DML.TiposAcesso;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXTEREN.Acesso.BLL
{
    public class BoParametrosJson
    {
        private readonly TipoProduto _tipoAcessoProduto;
        private readonly ILogger _logger;

        public BoParametrosJson(TipoProduto tipoAcessoProduto)
        {
            _tipoAcessoProduto = tipoAcessoProduto;
            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// The Base64 text is decoded twice, once in the validation and again here. An invalid
        /// record is only logged, so a later valid record of the same routine can still be
        /// returned.
        /// </summary>
        public T ConsultarParametroJson<T>(string pNomeRotina)
        {
            var dispatcher = new DispatcherParametrosJson(_tipoAcessoProduto);
            var parametrosJson = dispatcher.ListarParametrosJson(pNomeRotina);

            foreach (var parametroJson in parametrosJson)
            {
                var base64 = parametroJson.Base64Json;
                if (!string.IsNullOrEmpty(base64))
                {
                    try
                    {
                        // Fazer verificação de campos conforme o JSON antes de desserializar
                        if (ValidarCamposDoJsonAntesDeDeserializar<T>(parametroJson.Base64Json))
                        {
                            var byteJson = Convert.FromBase64String(base64);
                            var stringJson = Encoding.UTF8.GetString(byteJson);

                            return JsonConvert.DeserializeObject<T>(stringJson);
                        }

                        _logger.Error("Campos do JSON inválidos para rotian {Rotina}.", parametroJson.NomeRotina);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Erro ao processar rotina {Rotina}: {Erro}", parametroJson.NomeRotina, e.Message);
                    }
                }
            }

            // Reached when there are no records, every Base64 value is empty or every attempt
            // failed: null for reference types, zero or false for value types.
            return default;
        }

        public void AtualizarParametroJson(string pNomeRotina, string pJson)
        {
            // Any valid JSON passes this check, but an array, a scalar or an object with nested
            // values cannot become the string dictionary below, so that deserialization throws.
            if (!IsJsonValido(pJson))
            {
                throw new ArgumentException("O valor fornecido não é um JSON válido.", nameof(pJson));
            }

            var jsonObj = JsonConvert.DeserializeObject<Dictionary<string, string>>(pJson);

            // ToList takes a copy of the keys so the dictionary can be changed during the loop.
            // For example, {"a":null,"b":"x"} becomes {"a":"","b":"x"}.
            foreach (var key in jsonObj.Keys.ToList())
            {
                // Garantir que valores vazios sejam tratados como vazio.
                if (string.IsNullOrEmpty(jsonObj[key]))
                {
                    jsonObj[key] = string.Empty;
                }
            }

            // The normalized dictionary is serialized again, so the stored text can differ in
            // layout from pJson.
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(jsonObj)));

            var dispatcher = new DispatcherParametrosJson(_tipoAcessoProduto);

            dispatcher.AtualizarParametroJson(pNomeRotina, base64);
        }

        private static bool IsJsonValido(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return false;

            try
            {
                JToken.Parse(json);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// JObject.Parse accepts only an object at the top level, so an array or a scalar fails
        /// here for every T, is logged and gives false. The extra check for dictionary targets
        /// repeats that condition. Base64 or parse errors are caught and also give false.
        /// </summary>
        private bool ValidarCamposDoJsonAntesDeDeserializar<T>(string base64Json)
        {
            try
            {
                var byteJson = Convert.FromBase64String(base64Json);
                var stringJson = Encoding.UTF8.GetString(byteJson);

                // Parse o JSON para um JObject
                var jsonObject = JObject.Parse(stringJson);

                // Verificar se a classe T é um dicionário
                var tType = typeof(T);
                if (tType.IsGenericType && tType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    // Verificar se o JObject é realmente um dicionário
                    if (jsonObject.Type != JTokenType.Object)
                    {
                        _logger.Error("O JSON não é um objeto e não pode ser deserializado para um dicionário.");
                        return false;
                    }

                    return true;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Erro ao validar o JSON: {Message}", ex.Message);
                return false;
            }
        }
    }
}
