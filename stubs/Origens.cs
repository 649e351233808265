// Stand-in for the IOrigemService the hosting web application hands to UsuarioService (one per
// product and user type, from the product's own origin registry), which can't be had here. It
// answers an origin's document from the codes and documents it is given.
using System.Collections.Generic;
using IXTEREN.Padrao.Interfaces;

namespace IXTEREN.Stubs
{
    public class OrigemDocumento : IOrigem
    {
        public string DocumentoId { get; set; }
    }

    public class OrigemService : IOrigemService
    {
        private readonly IDictionary<int, string> _documentos;

        /// <param name="documentos">Document (CPF/CNPJ) of each origin code.</param>
        public OrigemService(IDictionary<int, string> documentos)
        {
            _documentos = documentos;
        }

        /// <summary>The origin with that code, or null when it is not known.</summary>
        public IOrigem ConsultarCodigo(int codigo)
        {
            return _documentos.TryGetValue(codigo, out var documento) ? new OrigemDocumento { DocumentoId = documento } : null;
        }
    }
}
