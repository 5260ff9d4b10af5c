/*
 * A serial port of this machine that a card reader can be attached to, by its number (COM3 is 3),
 * and the listing of the machine's serial ports.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;

namespace EResults.UtilityClasses
{
    public class ComPort
    {
        public short Port { get; set; }
    }

    public static class ComPortHandler
    {
        /// <summary>
        /// The ports in number order; a port whose name ends in no number is left out.
        /// </summary>
        public static IEnumerable<ComPort> LoadComPorts()
        {
            return SerialPort.GetPortNames()
                .Select(name => Regex.Match(name, @"(\d+)$"))
                .Where(m => m.Success && short.TryParse(m.Value, out _))
                .Select(m => new ComPort { Port = short.Parse(m.Value) })
                .OrderBy(p => p.Port)
                .ToList();
        }
    }
}
