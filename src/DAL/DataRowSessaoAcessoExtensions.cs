/*
 * Reads a DataRow column through a caller-supplied parser, returning the fallback when the column
 * is absent, null or DBNull, or when parsing throws.
 */
using System;
using System.Data;

namespace IXTEREN.Acesso.DAL
{
	internal static class DataRowSessaoAcessoExtensions
	{
		public static T TryGetValue<T>(
				this DataRow row,
				string columnName,
				Func<object, T> parse,
				T fallback = default)
		{
			if (!row.Table.Columns.Contains(columnName))
				return fallback;

			var value = row[columnName];

			if ((value == null) || (value == DBNull.Value))
				return fallback;

			try
			{
				return parse(value);
			}
			catch
			{
				return fallback;
			}
		}
	}
}
