/*
 * Covers the per-product business objects for user origins, user groups with their routines, and
 * approval levels, all run against CartaoConsignado. Each test creates its own users, groups or
 * systems with names from Dados.NovoLogin. It then checks the filters, paging, ordering and
 * replacements these objects perform. Codes returned by the Incluir calls are the keys that every
 * later query and change uses.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using Xunit;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Tests
{
    public class GrupoOrigemAlcadaTests
    {
        private const TipoProduto Produto = TipoProduto.CartaoConsignado;

        [Fact]
        public void OrigensDoUsuario()
        {
            // codigo and codigo + 1 become a Promotora and a Loja origin. They come back
            // zero-padded to six digits (42 as 000042) and ordered Loja before Promotora.
            var codigo = Dados.NovoCodigo();
            var origens = new OrigemUsuario();
            origens.Origens.Add(new Origem(codigo.ToString(), "", TipoOrigem.Promotora));
            origens.Origens.Add(new Origem((codigo + 1).ToString(), "", TipoOrigem.Loja));
            var login = Dados.NovoLogin();
            // The origins are attached at the moment the user is included.
            var usuario = Dados.IncluirUsuario(Produto, login, origens: origens);
            var bo = new BoOrigemUsuario(Produto);

            var doLogin = bo.ConsultarOrigens_Usuario(login);
            Assert.Equal((usuario, login), (doLogin.CodigoUsuario, doLogin.LoginUsuario));
            Assert.Equal(new[] { (TipoOrigem.Loja, (codigo + 1).ToString("D6")), (TipoOrigem.Promotora, codigo.ToString("D6")) },
                doLogin.Origens.Select(o => (o.Tipo, o.Codigo)));
            // The overload that takes a type and a situation is expected to return nothing for
            // this user.
            Assert.Empty(bo.ConsultarOrigens_Usuario(TipoOrigem.Promotora, login, TipoSituacao.Todas));
            // codigo is registered only as a Promotora, so searching for it as a Loja finds no
            // one.
            Assert.Equal(login, bo.ConsultarUsuariosPromotora(codigo, TipoOrigem.Promotora).Single().Login);
            Assert.Empty(bo.ConsultarUsuariosPromotora(codigo, TipoOrigem.Loja));

            bo.ExcluirOrigemUsuario(usuario);
            // Once the origins are removed, the by-login query gives null instead of an empty
            // object.
            Assert.Null(bo.ConsultarOrigens_Usuario(login));
            Assert.Empty(bo.ConsultarUsuariosPromotora(codigo, TipoOrigem.Promotora));
        }

        [Fact]
        public void GruposDeUsuario()
        {
            IBoGrupoUsuario bo = new BoGrupoUsuario(Produto);
            var nome = Dados.NovoLogin();
            // The bool is Auditoria, checked below. The second overload also sets the user level
            // and a window of hours.
            var a = bo.IncluirGrupoUsuario(nome + "A", TipoAcessoUsuario.Interno, true, 7);
            var b = bo.IncluirGrupoUsuario(nome + "B", TipoAcessoUsuario.Externo, false, TipoUsuario.Supervisor, "08:00", "18:00", 0);

            var grupoB = bo.ConsultarGrupoUsuario(b);
            Assert.Equal((nome + "B", TipoAcessoUsuario.Externo, TipoUsuario.Supervisor, "08:00", "18:00", TipoSituacao.Ativo),
                (grupoB.NomeGrupo, grupoB.TipoAcesso, grupoB.NivelAcessoUsuario, grupoB.HoraInicio, grupoB.HoraFim, grupoB.Status));
            Assert.True(bo.ConsultarGrupoUsuario(a).Auditoria);
            // Paging takes a page index, then a page size. Page 0 of size 10 lists a then b, and
            // page 1 of size 1 holds only b.
            Assert.Equal(new[] { a, b }, bo.ConsultarGrupo_ListaPaginada(nome, TipoSituacao.Todas, 0, 10).Select(g => g.CodigoGrupo));
            Assert.Equal(b, bo.ConsultarGrupo_ListaPaginada(nome, TipoSituacao.Todas, 1, 1).Single().CodigoGrupo);

            // The final S keeps a active. AlterarStatusGrupoUsuario with N makes b inactive, which
            // leaves 1 active group out of 2.
            bo.AlterarGrupoUsuario(a, nome + "C", TipoAcessoUsuario.Interno, false, "ADMIN", "127.0.0.1", "09:00", "17:00", 7, "S");
            bo.AlterarStatusGrupoUsuario(b, "ADMIN", "127.0.0.1", "N");
            Assert.Equal((nome + "C", false, "09:00"), (bo.ConsultarGrupoUsuario(a).NomeGrupo, bo.ConsultarGrupoUsuario(a).Auditoria, bo.ConsultarGrupoUsuario(a).HoraInicio));
            Assert.Equal(1, bo.ConsultarGrupo_QtdListaPaginada(nome, TipoSituacao.Ativo));
            Assert.Equal(2, bo.ConsultarGrupo_QtdListaPaginada(nome, TipoSituacao.Todas));
            Assert.Contains(bo.ConsultarListaGrupoUsuario(TipoAcessoUsuario.Externo, TipoSituacao.Inativo), g => g.CodigoGrupo == b);
            // The chain list filters by access type, and b is Externo, so it is absent.
            Assert.DoesNotContain(bo.ConsultarListaGrupoUsuarioCadeia(TipoAcessoUsuario.Interno, TipoSituacao.Todas), g => g.CodigoGrupo == b);
            // Altering b with a final S is expected to bring it back to Ativo, and empty hours are
            // accepted.
            bo.AlterarGrupoUsuario(b, nome + "B", TipoAcessoUsuario.Externo, false, TipoUsuario.Loja, "ADMIN", "127.0.0.1", "", "", 0, "S");
            Assert.Equal((TipoUsuario.Loja, TipoSituacao.Ativo), (bo.ConsultarGrupoUsuario(b).NivelAcessoUsuario, bo.ConsultarGrupoUsuario(b).Status));

            var login = Dados.NovoLogin();
            Dados.IncluirUsuario(Produto, login, grupos: new GruposUsuario { new GrupoUsuario { CodigoGrupo = b } });
            // The export lists the groups of the given login, one row per group, with the group
            // code in GUCODGRP.
            var csv = bo.GetDataSetToCSV(login).Tables[0];
            Assert.Equal(b, System.Convert.ToInt32(csv.Rows.Cast<DataRow>().Single()["GUCODGRP"]));
        }

        [Fact]
        public void RotinasDosGrupos()
        {
            var sistema = Dados.NovoLogin();
            // Registers two routines under a new system name, so only this test's rows belong to
            // that system.
            new BoRotinas(Produto).IncluirRotinasSiteMap(sistema, new IXTEREN.Padrao.DML.Rotinas
            {
                new() { NomeSistema = sistema, NomeRotina = "Pedido", DescricaoRotina = "Pedidos" },
                new() { NomeSistema = sistema, NomeRotina = "Cliente", DescricaoRotina = "Clientes" }
            });
            // Maps the stored routines back to plain Rotina objects for the grants below.
            var doSistema = new BoRotinas(Produto).ConsultarRotinasSistema(sistema).Select(r => new Rotina { NomeSistema = r.NomeSistema, NomeRotina = r.NomeRotina }).ToList();
            var bo = new BoGrupoUsuario(Produto);
            var a = bo.IncluirGrupoUsuario(Dados.NovoLogin(), TipoAcessoUsuario.Interno, false, 0);
            var b = bo.IncluirGrupoUsuario(Dados.NovoLogin(), TipoAcessoUsuario.Interno, false, 0);
            var outro = new Rotina { NomeSistema = "OUTRO" + sistema, NomeRotina = "Pedido" };

            // a gets both routines of the system plus one from another system.
            bo.IncluirRotinaGrupoUsuario(a, new Rotinas(doSistema) { outro });
            // b is granted in two calls, and only the second call's routine is expected to remain.
            bo.IncluirRotinaGrupoUsuario(b, new Rotinas(doSistema.Take(1)));
            bo.IncluirRotinaGrupoUsuario(b, new Rotinas(doSistema.Skip(1)));

            Assert.Equal(new[] { "Cliente" }, bo.ConsultarRotinasGrupoUsuario(b, sistema).Select(r => r.NomeRotina));
            Assert.Equal(3, bo.ConsultarRotinasGrupoUsuario(a).Count);
            Assert.Equal(3, bo.ConsultarGrupoUsuario(a).DireitosRotina.Count);
            // The system name is matched ignoring case, while an empty name matches nothing.
            Assert.Equal(2, bo.ConsultarRotinasGrupoPorSistema(a, sistema.ToLower()).Count);
            Assert.Empty(bo.ConsultarRotinasGrupoPorSistema(a, ""));
            var grupos = new GruposUsuario { new GrupoUsuario { CodigoGrupo = a }, new GrupoUsuario { CodigoGrupo = b } };
            // Cliente is granted to both groups but counted once, which gives 3 rather than 4.
            Assert.Equal(3, bo.ConsultarRotinasDosGrupos(grupos).Count);
            Assert.Equal(2, bo.ConsultarRotinasDosGruposPorSistema(grupos, sistema).Count);

            // Removing a's routines for one system keeps those of the other system.
            bo.ExcluirRotinaGrupoUsuario(a, sistema);
            Assert.Equal(new[] { outro.NomeSistema }, bo.ConsultarRotinasGrupoUsuario(a).Select(r => r.NomeSistema));
        }

        // The routines of a group are replaced in one transaction: a failing insert leaves the earlier ones.
        [Fact]
        public void IncluirRotinasDesfazTudoQuandoUmaFalha()
        {
            var bo = new BoGrupoUsuario(Produto);
            var grupo = bo.IncluirGrupoUsuario(Dados.NovoLogin(), TipoAcessoUsuario.Interno, false, 0);
            var sistema = Dados.NovoLogin();
            bo.IncluirRotinaGrupoUsuario(grupo, new Rotinas { new Rotina { NomeSistema = sistema, NomeRotina = "Antiga" } });

            // The 101-character name is expected to make the second insert fail.
            Assert.ThrowsAny<System.Exception>(() => bo.IncluirRotinaGrupoUsuario(grupo, new Rotinas
            {
                new Rotina { NomeSistema = sistema, NomeRotina = "Nova" },
                new Rotina { NomeSistema = sistema, NomeRotina = new string('X', 101) }
            }));
            // Nova, inserted before the failing row, is gone as well, and Antiga was not removed.
            Assert.Equal(new[] { "Antiga" }, bo.ConsultarRotinasGrupoUsuario(grupo, sistema).Select(r => r.NomeRotina));
        }

        [Fact]
        public void AlcadasDaEsteira()
        {
            var bo = new BoAlcadaEsteira(Produto);
            var nome = Dados.NovoLogin();
            // The blank middle phase is dropped and the list is read back as three entries padded
            // with an empty string. The 9 is stored as CodigoUsuarioInclusao.
            var a = bo.IncluirAlcadaEsteira(nome + "A", TipoCalculoAlcada.Valor, 1500.5, new List<string> { "ANALISE", " ", "PAGAMENTO" }, TipoAcessoUsuario.Interno, 9);
            var b = bo.IncluirAlcadaEsteira(nome + "B", TipoCalculoAlcada.Percentual, 10, new List<string>(), TipoAcessoUsuario.Interno, 9);

            var alcada = bo.ConsultarAlcada(a);
            Assert.Equal((nome + "A", TipoCalculoAlcada.Valor, 1500.5, TipoAcessoUsuario.Interno, 9, 1),
                (alcada.NomeAlcada, alcada.TipoDeCalculo, alcada.ValorAlcada, alcada.TipoAcessoAlcada, alcada.CodigoUsuarioInclusao, alcada.Sequencial));
            Assert.Equal(new[] { "ANALISE", "PAGAMENTO", "" }, alcada.Fases);

            // Each alteration raises Sequencial by one, from 1 to 2 here.
            bo.AlterarAlcadaEsteira(a, nome + "C", TipoCalculoAlcada.Percentual, 20, new List<string> { "FINAL" }, TipoAcessoUsuario.Externo, 10);
            alcada = bo.ConsultarAlcada(a);
            Assert.Equal((nome + "C", TipoCalculoAlcada.Percentual, 20.0, TipoAcessoUsuario.Externo, 2), (alcada.NomeAlcada, alcada.TipoDeCalculo, alcada.ValorAlcada, alcada.TipoAcessoAlcada, alcada.Sequencial));
            // An unknown code gives null.
            Assert.Null(bo.ConsultarAlcada(-1));

            Assert.Contains(bo.ConsultarListaAlcadas(TipoAcessoUsuario.Externo), x => x.CodigoAlcada == a);
            Assert.DoesNotContain(bo.ConsultarListaAlcadas(TipoAcessoUsuario.Externo), x => x.CodigoAlcada == b);
            Assert.Contains(bo.ConsultarListaAlcadas(TipoAcessoUsuario.Interno), x => x.CodigoAlcada == b);
            // With a renamed to the C suffix, b now lists before a. Page 1 of size 1 is the second
            // entry, which is a.
            Assert.Equal(new[] { b, a }, bo.ConsultarAlcadas_ListaPaginada(nome, 0, 10).Select(x => x.CodigoAlcada));
            Assert.Equal(a, bo.ConsultarAlcadas_ListaPaginada(nome, 1, 1).Single().CodigoAlcada);
            Assert.Equal(2, bo.ConsultarAlcadas_QtdListaPaginada(nome));
        }
    }
}
