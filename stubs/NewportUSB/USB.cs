// Stand-in for Newport's USB library (Newport.USBComm: USB, DevInfo) and the Newport 1918-C optical
// power meters behind it. It simulates meters that answer the text commands NewPortPMUsb sends:
// a setting command ("PM:Lambda 785") stores the value if the meter accepts it, a query ("PM:Lambda?")
// leaves its reply to be fetched by the next Read. Settings of the simulation (environment):
//   NEWPORT_USB_METERS            number of meters on the bus (default 1; 0 = none connected)
//   NEWPORT_USB_POWER_W           optical power falling on the detector in W (default 1E-3)
//   NEWPORT_USB_DETECTOR_CALDATE  detector calibration date, yyyy-MM-dd (default 30 days ago)
//   NEWPORT_USB_METER_CALDATE     meter calibration date, yyyy-MM-dd (default 30 days ago)
namespace Newport.USBComm
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    public class DevInfo
    {
        public int ID;
        public string Description;
    }

    public class USB
    {
        private readonly Dictionary<int, Meter> meters = new Dictionary<int, Meter>();

        public bool OpenDevices()
        {
            meters.Clear();
            int n = int.Parse(Environment.GetEnvironmentVariable("NEWPORT_USB_METERS") ?? "1", CultureInfo.InvariantCulture);
            for (int id = 1; id <= n; id++) meters[id] = new Meter(id);
            return meters.Count > 0;
        }

        public ArrayList GetDevInfoList()
        {
            var list = new ArrayList();
            foreach (var m in meters.Values)
                list.Add(new DevInfo { ID = m.Id, Description = "NEWPORT 1918-C SN:" + m.Serial });
            return list;
        }

        public void CloseDevices() { meters.Clear(); }

        /// <summary>0 when the device took the command, -1 for an unknown device.</summary>
        public int Write(int id, string cmd)
        {
            Meter m;
            if (!meters.TryGetValue(id, out m)) return -1;
            m.Command(cmd);
            return 0;
        }

        /// <summary>0 with the reply to the last query; -1 when there is nothing to read.</summary>
        public int Read(int id, StringBuilder sb)
        {
            Meter m;
            if (!meters.TryGetValue(id, out m) || m.Reply == null) return -1;
            sb.Append(m.Reply);
            m.Reply = null;
            return 0;
        }

        private class Meter
        {
            public readonly int Id;
            public readonly string Serial;
            public string Reply;
            private int reads;

            // Setting -> accepted range; the meter ignores values outside it.
            private static readonly Dictionary<string, double[]> Limits = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase)
            {
                { "PM:ZEROVAL", new[] { -1.0, 1.0 } }, { "PM:ATT", new[] { 0.0, 1 } }, { "PM:AUTO", new[] { 0.0, 2 } },
                { "PM:FILT", new[] { 0.0, 3 } }, { "PM:DIGITALFILTER", new[] { 1.0, 10000 } }, { "PM:UNITS", new[] { 0.0, 6 } },
                { "PM:LAMBDA", new[] { 400.0, 1100 } }, { "PM:MODE", new[] { 0.0, 6 } },
            };
            private readonly Dictionary<string, double> settings = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
            {
                { "PM:ZEROVAL", 0 }, { "PM:ATT", 0 }, { "PM:AUTO", 0 }, { "PM:FILT", 0 }, { "PM:DIGITALFILTER", 1 },
                { "PM:UNITS", 2 }, { "PM:LAMBDA", 633 }, { "PM:MODE", 1 },
            };

            public Meter(int id)
            {
                Id = id;
                Serial = (12510003 + id).ToString(CultureInfo.InvariantCulture);
            }

            public void Command(string cmd)
            {
                var parts = cmd.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) return;
                string name = parts[0];
                double v;
                if (name.EndsWith("?")) Reply = Query(name.TrimEnd('?'));
                else if (parts.Length == 2 && Limits.ContainsKey(name)
                         && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                         && v >= Limits[name][0] && v <= Limits[name][1])
                    settings[name] = v;
            }

            private string Query(string name)
            {
                switch (name.ToUpperInvariant())
                {
                    case "*IDN": return "NEWPORT 1918-C V1.40 09/04/15 SN:" + Serial;
                    case "PM:POWER": return Power().ToString("E6", CultureInfo.InvariantCulture);
                    case "PM:ATTSN": return "A" + Serial;
                    case "PM:DETSN": return "D" + Serial;
                    case "PM:CALDATE": return CalDate("NEWPORT_USB_DETECTOR_CALDATE");
                    case "PM:CAL:DATE": return CalDate("NEWPORT_USB_METER_CALDATE");
                }
                double v;
                if (!settings.TryGetValue(name, out v)) return null;   // unknown query: nothing to read
                return v.ToString(v == Math.Floor(v) ? "0" : "E6", CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// The detector reads the incident power plus a dark offset of 5 nW, with a repeating
            /// ripple of -0.2 % to +0.2 % over five readings, less the stored zero value.
            /// </summary>
            private double Power()
            {
                double p = double.Parse(Environment.GetEnvironmentVariable("NEWPORT_USB_POWER_W") ?? "1E-3", CultureInfo.InvariantCulture);
                double ripple = 0.001 * (reads++ % 5 - 2);
                return p * (1 + ripple) + 5e-9 - settings["PM:ZEROVAL"];
            }

            private static string CalDate(string variable)
            {
                string s = Environment.GetEnvironmentVariable(variable);
                DateTime d = s == null ? DateTime.Today.AddDays(-30) : DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return d.ToString("ddMMMyyyy", CultureInfo.InvariantCulture).ToUpperInvariant();
            }
        }
    }
}
