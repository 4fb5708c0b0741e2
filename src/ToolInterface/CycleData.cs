/*
 * Parses one fixed-layout history record into header values and a list of time and pressure
 * points. The constructor reads a little-endian header, then three plot sections whose samples are
 * big-endian, and one millisecond counter carries time across all three sections. If the record's
 * first word differs from the requested counter, the result has no points and IsValid stays false.
 * ErrorMessages then reports an invalid entry; otherwise it joins the translated names of the
 * clearance flags that are set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DordeRo.ToolInterface
{
    public class CycleData
    {
        public CycleData(byte[] rawData, uint processCounter)
        {
            using (MemoryStream stream = new MemoryStream(rawData))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                ProcessCounter = processCounter;
                // The record repeats the index it belongs to. On a mismatch, every later field
                // keeps its default value.
                if (processCounter != reader.ReadUInt32())
                {
                    // entry not found
                    Points = new CycleDataPoint[0];
                    return;
                }

                uint time = reader.ReadUInt32();
                // Stored as Unix seconds and shown in local time.
                Timestamp = DateTimeOffset.FromUnixTimeSeconds(time).LocalDateTime;
                Clearance = (Clearance)reader.ReadUInt32();
                
                DesiredPressure = reader.ReadSingle();
                MaxPressure = reader.ReadSingle();
                BoardTemperature = reader.ReadSingle();
                BatteryVoltage = reader.ReadSingle();
                var toolPoints = new List<CycleDataPoint>();
                // All three sections share this running time in milliseconds, so together they
                // form one continuous time axis.
                float time_ms = 0;
                ReadPlotSection(toolPoints, reader, ref time_ms);
                ReadPlotSection(toolPoints, reader, ref time_ms);
                ReadPlotSection(toolPoints, reader, ref time_ms);
                Points = toolPoints;
                if (toolPoints.Count > 0)
                    CycleTime = toolPoints[toolPoints.Count - 1].Time;
                IsValid = true;
            }
        }

        /// <summary>
        /// The high byte comes first, so bytes 0x01 and 0x2C give 1*256+44 = 300. Reading past the
        /// end of the buffer throws EndOfStreamException.
        /// </summary>
        private static ushort ReadUInt16BigEndian(BinaryReader reader)
        {
            byte first = reader.ReadByte();
            byte second = reader.ReadByte();
            return (ushort)(first * 256 + second);
        }

        private static void ReadPlotSection(List<CycleDataPoint> list, BinaryReader reader, ref float time)
        {
            byte multiplyer = reader.ReadByte();
            // The step in milliseconds doubles with each unit of the multiplier: 0 gives 5 ms and
            // 2 gives 20 ms.
            float timeStep = 5 * (float)Math.Pow(2, multiplyer);
            byte numberOfSamples = reader.ReadByte();
            // Each section has its own scale: a raw value of 1500 with denominator 100 gives 15. A
            // denominator of 0 gives infinity or NaN under float division, not an exception.
            ushort denominator = ReadUInt16BigEndian(reader);

            for (int i = 0; i < numberOfSamples; i++)
            {
                float pressure = (float)ReadUInt16BigEndian(reader) / denominator;
                // Time is stored in seconds and advanced after the add. With a 5 ms step, three
                // samples land at 0, 0.005 and 0.01 s, and the next section starts at 15 ms.
                list.Add(new CycleDataPoint(time / 1000.0F, pressure));
                time += timeStep;
            }
        }

        /// <summary>
        /// One-based for display, so counter 0 shows as 1.
        /// </summary>
        public uint DisplayedProcessCounter => ProcessCounter + 1;
        /// <summary>Index used to retrieve history entry</summary>
        public uint ProcessCounter { get; }
        public DateTime Timestamp { get; }
        public Clearance Clearance { get; }
        /// <summary>Pressure in bar</summary>
        public float DesiredPressure { get; }
        /// <summary>Pressure in bar</summary>
        public float MaxPressure { get; }
        /// <summary>Deg celsius</summary>
        public float BoardTemperature { get; }
        /// <summary>Volt</summary>
        public float BatteryVoltage { get; }
        /// <summary>Duration of pressure cycle in s</summary>
        public float CycleTime { get; }

        public string ErrorMessages
        {
            get
            {
                // This branch also covers a valid record whose sections held no samples.
                if (Points.Count == 0)
                    return Translation.Instance.InvalidEntry;
                
                var values = Enum.GetValues(typeof(Clearance)).Cast<Clearance>();
                // Each enum member whose bits overlap the stored value adds one translated text
                // under the key "Clearance.<name>". A member equal to 0 never matches, and a value
                // with no flags set gives an empty string.
                var messages = values.Where(item => (Clearance & item) != 0).Select(c => Translation.Translate($"Clearance.{c}"));
                return string.Join(", ", messages);
            }
        }

        /// <summary>List of points in the pressure cycle [time(s), pressure]</summary>
        public IReadOnlyList<CycleDataPoint> Points { get; }
    
        /// <summary>
        /// Whether the data has been read correctly.
        /// If false, some fields may be undefined.
        /// </summary>
        public bool IsValid { get; }
    }
}
