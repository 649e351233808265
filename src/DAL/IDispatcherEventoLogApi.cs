/*
 * Stores API log events, returning a long, and fetches them by correlation Guid or by filter.
 */
using System;
using System.Collections.Generic;
using IXTEREN.Acesso.DML;

namespace IXTEREN.Acesso.DAL
{
	internal interface IDispatcherEventoLogApi
	{
		long Incluir(EventoLogApi evento);
		EventoLogApi Consultar(Guid correlationId);
		IReadOnlyList<EventoLogApi> Pesquisar(FiltroEventoLogApi filtro);
	}
}
