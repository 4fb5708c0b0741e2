using System;
using System.Linq;
using System.Text;

namespace DordeRo.Extensions
{ 
   public static class CsvExtensions
	{ 
      #region Private members

      private const char SEPARATOR = ';';
		private const char QUOTES = '"';

		#endregion

		/// <summary>
		/// null becomes an empty field. Quotes are doubled and the value is wrapped in quotes when
		/// it holds ';', '"', CR or LF, e.g. a"b becomes "a""b".
		/// </summary>
		public static string CsvEscape(this string value)
      {
			if (value == null)
			{
				return string.Empty;
			}
			// Replace every quote with 2 quotes
			value = value.Replace($"{QUOTES}", $"{QUOTES}{QUOTES}");

			// Do we have a separator, a quote or a line break in the content? Then put quotes around it. Excel will read line breaks just like that.
			if (value.Contains(SEPARATOR) || value.Contains(QUOTES) || value.Contains('\n') || value.Contains('\r'))
			{
				value = $"{QUOTES}{value}{QUOTES}";
			}
			return value;
		}

		public static void AppendCsvLine(this StringBuilder sb, params string[] values)
      { 
         // Every value is escaped and joined with ';'. The line ends with Environment.NewLine.
         var parts = values.Select(CsvEscape);
         sb.AppendLine(string.Join(SEPARATOR.ToString(), parts));
		}
   }
}
