/*
 * Writes the selected cycles as a semicolon-separated text file that opens as two-column rows in a
 * spreadsheet. The public Export builds the whole text in memory through the private Export and
 * writes it in one call, replacing any existing file. The output starts with a five-line header of
 * protocol name, serial number, firmware, software version and export time. Each cycle then adds
 * two marker lines, its metadata and one time/pressure row per recorded point. Temperature and
 * pressure are converted to Fahrenheit or psi when the constructor flags ask for it, and the
 * chosen unit is written next to the values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DordeRo.ToolInterface;
using DordeRo.Extensions;
using System.IO;
using DordeRo.Converters;
using DordeRo.ViewModels;

namespace DordeRo.MultiExport
{
	public class CsvExporter : IMultiCycleExporter
	{
		public const string CSV_FILTER = "CSV Files (*.csv)|*.csv";
		private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
		/// <summary>
		/// Invariant culture keeps the decimal point as '.' on every machine, so 1.5 never becomes
		/// "1,5" whatever the user's regional settings are.
		/// </summary>
		private static readonly IFormatProvider formatProvider = System.Globalization.CultureInfo.InvariantCulture;

		public CsvExporter(bool useFahrenheit, bool usePsi)
		{
			UseFahrenheit = useFahrenheit;
			UsePsi = usePsi;
		}

		public bool UseFahrenheit { get; }
		public bool UsePsi { get; }

		public void Export(string path, IEnumerable<CycleData> data)
		{
			var sb = Export(data);
			File.WriteAllText(path, sb.ToString());
		}

		public string GetFilter()
		{
			return CSV_FILTER;
		}

		public string GetFormatName()
		{
			return "CSV";
		}

		private StringBuilder Export(IEnumerable<CycleData> data)
		{
			var sb = new StringBuilder();

			//
			// Get some one-time data 
			//
			var toolStatus = IxdalinTool.Instance.ToolStatus;

			// general information about this file
			sb.AppendCsvLine("Header:", Translation.Instance.CycleProtocol);
			sb.AppendCsvLine("Serial-Nr.:", toolStatus.SerialNumber);
			sb.AppendCsvLine("Firmware:", toolStatus.FwVersion);
			sb.AppendCsvLine("Tool-Software:", MainViewModel.GetVersion());
			sb.AppendCsvLine("Export Date/Time:", DateTime.Now.ToString(DATE_FORMAT));

			//
			// Loop over all processes and extract this data
			//
			
			foreach (var item in data)
			{
				// dummy line to make it easier to find the next data set
				sb.AppendCsvLine("***", "***");
				sb.AppendCsvLine("***", "***");

				// cycle number and timestamp
				sb.AppendCsvLine("Cycle:", item.DisplayedProcessCounter.ToString().PadLeft(5, '0'));
				sb.AppendCsvLine("Cycle-Date:", item.Timestamp.ToString(DATE_FORMAT));

				// save cycle time
				sb.AppendCsvLine("Cycle Duration:", item.CycleTime.ToString(formatProvider));

				// save voltage
				sb.AppendCsvLine("Voltage:", item.BatteryVoltage.ToString(formatProvider));
					
				// save temperature
				float temperatureValue;
				string temperatureUnit;
				// Board temperature comes in Celsius; with UseFahrenheit it is converted and the
				// unit label switches to "F".
				if (UseFahrenheit)
				{
					temperatureValue = CelsiusFahrenheitConverter.ConvertCelsiusToFahrenheit(item.BoardTemperature);
					temperatureUnit = "F";
				}
				else
				{
					temperatureValue = item.BoardTemperature;
					temperatureUnit = "C";
				}
				sb.AppendCsvLine("Temperature:", temperatureValue.ToString(formatProvider));
				sb.AppendCsvLine("Temperature unit:", temperatureUnit);

				// save error messages
				sb.AppendCsvLine("Error(s):", item.ErrorMessages);

				// save pressure settings
				float targetPressure;
				float maxPressure;
				string pressureUnit;
					
				// Target and max pressure are converted together so both match the unit written in
				// the "Pressure unit:" line.
				if (UsePsi)
				{
					targetPressure = BarPsiConverter.ConvertBarToPsi(item.DesiredPressure);
					maxPressure = BarPsiConverter.ConvertBarToPsi(item.MaxPressure);
					pressureUnit = "psi";
				}
				else
				{
					targetPressure = item.DesiredPressure;
					maxPressure = item.MaxPressure;
					pressureUnit = "bar";
				}
				sb.AppendCsvLine("Pressure unit:", pressureUnit);
				sb.AppendCsvLine("Target Pressure:", targetPressure.ToString(formatProvider));
				sb.AppendCsvLine("Max Pressure:", maxPressure.ToString(formatProvider));
				
				// add line for x & y titles
				sb.AppendCsvLine("x-time[s]", "y-pressure[" + pressureUnit + "]");
				
				// Each point becomes one row of time and pressure. Pressure uses the same psi
				// conversion as the settings above, so the values match the y column title.
				foreach (var point in item.Points)
				{
					sb.AppendCsvLine(point.Time.ToString(formatProvider), (UsePsi ? BarPsiConverter.ConvertBarToPsi(point.Pressure) : point.Pressure).ToString(formatProvider));
				}
			}
			return sb;
		}
	}
}
