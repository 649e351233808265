/*
 * Rebuilds and reads the stored list of routines (rotinas) for a system, creating a new
 * DispatcherRotinas for the product type fixed at construction on each call. Routines arrive
 * either as a ready collection or, on the Obsolete path, as a menu XML. ConverterXMLRotinas
 * flattens that XML into one header record for the system followed by one record per titled menu
 * node, visited depth first. The bulk methods ask the dispatcher to delete the system's or
 * feature's entries, then insert each passed record with one call per record.
 */
using System;
using System.Linq;
using System.Xml;
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Padrao.Interfaces;

namespace IXTEREN.Acesso.BLL
{
    public class BoRotinas : IXTEREN.Padrao.DML.Rotina
    {
        /// <summary>
        /// Product type handed to every DispatcherRotinas this class creates; only the constructor
        /// sets it.
        /// </summary>
        private TipoProduto _tipoAcessoProduto;
        public BoRotinas(TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
        }

        [Obsolete("Método obsoleto. Este será descontinuado em atualizações futuras.")]
        public void IncluirRotinasSiteMap(string pNomeSistema, XmlDocument pXML)
        {
            if (pXML != null)
            {
                DispatcherRotinas dispatcherRotinas = new DispatcherRotinas(_tipoAcessoProduto);
                Rotinas oRotinas = ConverterXMLRotinas(pXML, pNomeSistema);

                // The deletion runs before any insert, so the system's routines are rebuilt from
                // the converted XML, including the header record that ConverterXMLRotinas puts
                // first.
                dispatcherRotinas.ExcluirRotinas(pNomeSistema);
                foreach (Rotina r in oRotinas)
                {
                    dispatcherRotinas.IncluirRotina(r.NomeSistema, r.NomeRotina, r.DescricaoRotina, r.DescricaoMenu, r.Nivel);
                }
            }
        }

        /// <summary>
        /// A null collection changes nothing, but an empty one still deletes all of the system's
        /// routines and inserts none. Deletion is keyed by pNomeSistema, while each insert passes
        /// the record's own NomeSistema, so a record naming another system is inserted under that
        /// other name.
        /// </summary>
        public void IncluirRotinasSiteMap(string pNomeSistema, IXTEREN.Padrao.DML.Rotinas pRotinas)
        {
            if (pRotinas != null)
            {
                DispatcherRotinas dispatcherRotinas = new DispatcherRotinas(_tipoAcessoProduto);

                dispatcherRotinas.ExcluirRotinas(pNomeSistema);

                foreach (IXTEREN.Padrao.DML.Rotina r in pRotinas)
                {
                    dispatcherRotinas.IncluirRotina(r.NomeSistema, r.NomeRotina, r.DescricaoRotina, r.DescricaoMenu, r.Nivel);
                }
            }
        }

        /// <summary>
        /// Replaces one feature's routines rather than the whole system. The feature is named by
        /// the DescricaoRotina of the first record whose NomeRotina is null or empty. If there is
        /// no such record, or its description is empty, nothing is deleted and all records are
        /// inserted on top of what is stored. A null or empty collection does nothing.
        /// </summary>
        public void IncluirRotinasFuncionalidades(string pNomeSistema, IXTEREN.Padrao.DML.Rotinas pRotinas)
        {
            if (pRotinas != null && pRotinas.Count > 0)
            {
                DispatcherRotinas dispatcherRotinas = new DispatcherRotinas(_tipoAcessoProduto);

                var item = pRotinas.FirstOrDefault((r => String.IsNullOrEmpty(r.NomeRotina)));
                string nomeFuncionalidade = item?.DescricaoRotina;

                if (!String.IsNullOrEmpty(nomeFuncionalidade))
                {
                    dispatcherRotinas.ExcluirRotinasFuncionalidades(pNomeSistema, nomeFuncionalidade);
                }

                // The header record that names the feature is inserted along with the others.
                foreach (IXTEREN.Padrao.DML.Rotina r in pRotinas)
                {
                    dispatcherRotinas.IncluirRotina(r.NomeSistema, r.NomeRotina, r.DescricaoRotina, r.DescricaoMenu, r.Nivel);
                }
            }
        }

        /// <summary>
        /// Returns whatever the dispatcher yields for the system name; the name is not checked
        /// here.
        /// </summary>
        public Rotinas ConsultarRotinasSistema(string pNomeSistema)
        {
            DispatcherRotinas dispatcherRotinas = new DispatcherRotinas(_tipoAcessoProduto);

            return dispatcherRotinas.ConsultarRotinasSistema(pNomeSistema);
        }

        #region Métodos privados
        [Obsolete ("Método obsoleto. Este será descontinuado em atualizações futuras.")]
        private static Rotinas ConverterXMLRotinas(XmlDocument xmlDoc, string pNomeSistema)
        {

            string nomePerfil = String.Empty;
            int Niveis = 0;
            Rotinas oRotinas = new Rotinas();
            if (nomePerfil != "-")
            {
                string descricaomenu = ObterDescricaoMenu(pNomeSistema);
                // Header record with empty NomeRotina and Nivel, using the system's menu label as
                // both routine and menu description; for a code ObterDescricaoMenu does not know,
                // both descriptions are empty.
                IncluiRegistroRotinas(oRotinas, new object[] { pNomeSistema, String.Empty, descricaomenu, descricaomenu, String.Empty });
            }

            // Starts from the first child of the document's top-level node at index 1, so the XML
            // needs at least two top-level nodes, such as a declaration followed by the root
            // element. The walk begins with an empty parent code and a counter of zero.
            MontarRotinasComBaseXmlMenuRecursivo(xmlDoc.ChildNodes[1].FirstChild, string.Empty, pNomeSistema, ref oRotinas, ref Niveis);

            return oRotinas;
        }

        [Obsolete("Método obsoleto. Este será descontinuado em atualizações futuras.")]
        private static string ObterDescricaoMenu(string pNomeSistema)
        {
            // Maps the listed system codes to menu labels; any other code, including null, gives
            // an empty string.
            switch (pNomeSistema)
            {
                case "BPOCMSS": return "Comissões";
                case "BPOBACK": return "BackOffice";
                case "BPOCONSIG": return "Front Empréstimo";
                case "BPOCARTAO": return "Front Cartao";
                case "BPOVEIC": return "Front Veículos";
                case "BPOACESSO": return "Acesso";
                default: return String.Empty;
            }
        }

        /// <summary>
        /// Depth-first walk that appends one record per child node that has a title other than "-"
        /// and either has no roles attribute or has roles splitting into exactly two parts. The
        /// children of every node with a usable title are visited, even when that node added no
        /// record. rotinas and pContador are passed by ref, so all levels share one list and one
        /// running counter.
        /// </summary>
        [Obsolete("Método obsoleto. Este será descontinuado em atualizações futuras.")]
        private static void MontarRotinasComBaseXmlMenuRecursivo(XmlNode no, string codigoPai, string pNomeSistema, ref Rotinas rotinas, ref int pContador)
        {
            string codigoPaiTemp = "";
            string roleSistema = string.Empty;
            // Sibling index for this level's code; it restarts at 0 in each recursive call, so a
            // code is unique only within one parent.
            int codigoFilho = 0;

            for (int i = 0; i < no.ChildNodes.Count; i++)
            {
                // Comment nodes are skipped and do not use up a sibling index.
                if (no.ChildNodes[i].NodeType != XmlNodeType.Comment)
                {
                    if (no.ChildNodes[i].Attributes.GetNamedItem("title") != null) {
                        // A title of "-" drops the node and its whole subtree.
                        if (no.ChildNodes[i].Attributes.GetNamedItem("title").InnerText != "-" )
                        {
                            if (no.ChildNodes[i].Attributes.GetNamedItem("roles") != null)
                            {
                                roleSistema = no.ChildNodes[i].Attributes.GetNamedItem("roles").InnerText;
                                string[] roleSistemaOuRotina;
                                // A '|' in roles takes priority as separator, otherwise '_' is
                                // used. Only a two-part result is kept, and its second part
                                // becomes NomeRotina: "SIS|CAD" and "SIS_CAD" both give "CAD",
                                // while "SIS_CAD_X" splits into three parts and adds no record.
                                if (roleSistema.Contains("|")) { roleSistemaOuRotina = roleSistema.Split('|'); }
                                else { roleSistemaOuRotina = roleSistema.Split('_'); }

                                if (roleSistemaOuRotina.Length == 2)
                                {

                                    // The level code is the parent code plus one character for
                                    // this sibling. Indices 0 to 9 give the digit, and 10 upward
                                    // give letters starting at 65 ('A'). Under parent "1", index 2
                                    // gives "12" and index 11 gives "1B".
                                    codigoPaiTemp = codigoPai + (codigoFilho > 9 ? char.ConvertFromUtf32(((codigoFilho - 10) + 65)) : codigoFilho.ToString());
                                    codigoFilho++;

                                    string descricaoAcionaMenu = string.Empty;
                                    if (no.ChildNodes[i].Attributes.GetNamedItem("description") != null)
                                    {
                                        descricaoAcionaMenu = no.ChildNodes[i].Attributes.GetNamedItem("description").InnerText;
                                    }
                                    // Falls back to the title when description is missing, empty
                                    // or whitespace.
                                    if (string.IsNullOrWhiteSpace(descricaoAcionaMenu))
                                    {
                                        descricaoAcionaMenu = no.ChildNodes[i].Attributes.GetNamedItem("title").InnerText;
                                    }

                                    IncluiRegistroRotinas(rotinas, new object[] { pNomeSistema, roleSistemaOuRotina[1], no.ChildNodes[i].Attributes.GetNamedItem("title").InnerText, descricaoAcionaMenu, codigoPaiTemp });

                                }

                            }
                            else
                            {
                                // Nodes without roles are menu groups. The shared counter numbers
                                // them across the whole tree in document order and prefixes
                                // DescricaoMenu, so the third such node, titled "Cadastros", gets
                                // "3_Cadastros".
                                pContador += 1;

                                codigoPaiTemp = codigoPai + (codigoFilho > 9 ? char.ConvertFromUtf32(((codigoFilho - 10) + 65)) : codigoFilho.ToString());
                                codigoFilho++;

                                string descricaoAcionaMenu = string.Empty;
                                if (no.ChildNodes[i].Attributes.GetNamedItem("description") != null)
                                {
                                    descricaoAcionaMenu = no.ChildNodes[i].Attributes.GetNamedItem("description").InnerText;
                                }
                                if (string.IsNullOrWhiteSpace(descricaoAcionaMenu))
                                {
                                    descricaoAcionaMenu = no.ChildNodes[i].Attributes.GetNamedItem("title").InnerText;
                                }

                                IncluiRegistroRotinas(rotinas, new object[] { pNomeSistema, string.Empty, no.ChildNodes[i].Attributes.GetNamedItem("title").InnerText, pContador.ToString() + "_" + descricaoAcionaMenu, codigoPaiTemp });

                            }

                            // When this node added no record because its roles did not split into
                            // two, codigoPaiTemp still holds the code of the last sibling that
                            // did, or an empty string if none has.
                            MontarRotinasComBaseXmlMenuRecursivo(no.ChildNodes[i], codigoPaiTemp, pNomeSistema, ref rotinas, ref pContador);
                        }

                    }
                }
            }
        }

        [Obsolete("Método obsoleto. Este será descontinuado em atualizações futuras.")]
        private static void IncluiRegistroRotinas(Rotinas pRotina, object[] pCampos)
        {
            // Fields are read by position: system, routine name, routine description, menu
            // description, level. Convert.ToString turns a null entry into an empty string.
            pRotina.Add(new Rotina()
            {
                NomeSistema = Convert.ToString(pCampos[0]),
                NomeRotina = Convert.ToString(pCampos[1]),
                DescricaoRotina = Convert.ToString(pCampos[2]),
                DescricaoMenu = Convert.ToString(pCampos[3]),
                Nivel = Convert.ToString(pCampos[4])
            });
        }
        #endregion
    }
}
