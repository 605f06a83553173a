/*
 * Time utilities that format a count of seconds as colon-separated fields, ask an NTP server for
 * the current time over UDP, cache that time per calendar day, and report how long the process has
 * run. GetNistTime is the caching layer over GetNetworkTime. The three static fields hold its
 * cached date, the tick count at the last refresh, and whether a fetch has been tried for the
 * current day.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System;
using CalteRia.Helper;

namespace CalteRia
{
    public class DateHelper
    {
        /// <summary>
        /// Each unit set in the format flags takes its whole part of the remaining seconds and
        /// subtracts it, so later fields show only the remainder; e.g. 3725.2 with hours, minutes
        /// and seconds becomes 3726, then "01" with 126 left, then "02" with 6 left, giving
        /// "01:02:06". Without the hours flag minutes are not capped, so 3725 gives "62:05".
        /// </summary>
        public static string ConvertFloatToTimeString(float time, TimeFormat format = TimeFormat.Default, string digitFormat = "{0:00}")
        {
            string result = "";

            if ((format & TimeFormat.Seconds) != 0)
            {
                // Rounding up first makes any fraction count as a full second before hours and
                // minutes are taken, so 59.1 with minutes and seconds shows as "01:00" rather than
                // "00:59".
                time = (float)Math.Ceiling(time);
            }

            if ((format & TimeFormat.Hours) != 0)
            {
                int hours = (int)(time / 3600);
                result = String.Format(digitFormat, hours);
                time -= hours * 3600;
            }

            if ((format & TimeFormat.Minutes) != 0)
            {
                if (result.Length > 0)
                {
                    result += ":";
                }

                int minutes = (int)(time / 60);
                result += String.Format(digitFormat, minutes);
                time -= minutes * 60;
            }

            if ((format & TimeFormat.Seconds) != 0)
            {
                if (result.Length > 0)
                {
                    result += ":";
                }

                // The modulo keeps the field below 60 when minutes are not shown, so 125 with only
                // seconds set prints as "05".
                int seconds = (int)Math.Ceiling(time) % 60;
                result += String.Format(digitFormat, seconds);
            }

            return result;
        }

        private static DateTime ms_currentDate = DateTime.Now;
        private static int ms_timeElapsedSinceLastDateUpdate = 0;
        private static bool ms_fetchedNistTime = false;
        /// <summary>
        /// Sends a 48-byte NTP request to the first address resolved for the configured time server
        /// on port 123, with five-second send and receive timeouts. DNS, socket or timeout failures
        /// reach the caller as exceptions.
        /// </summary>
        public static DateTime GetNetworkTime()
        {
            byte[] ntpData = new byte[48];

            ntpData[0] = 0x1B;

            var addresses = Dns.GetHostEntry(Data.EngineSettings.Singleton.TimeServerHost).AddressList;
            var ipEndPoint = new IPEndPoint(addresses[0], 123);

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SendTimeout = 5000;
            socket.ReceiveTimeout = 5000;

            socket.Connect(ipEndPoint);

            socket.Send(ntpData);
            socket.Receive(ntpData);
            
            socket.Dispose();

            //INTEGER PART
            ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | (ulong)ntpData[43];
            //FRACTIONAL PART
            ulong fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | (ulong)ntpData[47];
            // The reply's transmit timestamp holds seconds since 1900 in bytes 40-43 and a binary
            // fraction of a second in bytes 44-47, so fractPart is scaled by 1000/2^32; e.g. a
            // fraction of 0x80000000 adds 500 ms.
            ulong milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

            // The result is the server's UTC time, with DateTimeKind left unspecified.
            return (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);
        }

        /// <summary>
        /// Returns the cached date, which is refreshed from the network at most once per local day;
        /// the value is returned as stored, without adding the time elapsed since it was set.
        /// </summary>
        public static DateTime GetNistTime()
        {
            int currentTimeElapsedSinceLastDateUpdate = Environment.TickCount - ms_timeElapsedSinceLastDateUpdate;
            // The day check adds the ticks elapsed since the last refresh to the cached date; on
            // the first call the stored tick is 0, so the full TickCount is added. Crossing into
            // another day resets the cache to local Now and reopens the network fetch.
            if ((ms_currentDate + TimeSpan.FromMilliseconds(currentTimeElapsedSinceLastDateUpdate)).Day != ms_currentDate.Day)
            {
                ms_currentDate = DateTime.Now;
                ms_timeElapsedSinceLastDateUpdate = Environment.TickCount;
                ms_fetchedNistTime = false;
            }

            if (!ms_fetchedNistTime)
            {
                // Up to three tries: a success breaks out, an exception moves on to the next try,
                // and if all three fail ms_currentDate keeps its previous value.
                for (int attempts = 0; attempts < 3; attempts++)
                {
                    try
                    {
                        // The flag is set before the request, so after three failures the local Now
                        // fallback stays in place until the day changes.
                        ms_timeElapsedSinceLastDateUpdate = Environment.TickCount;
                        ms_fetchedNistTime = true;
                        DateTime networkDateTime = DateHelper.GetNetworkTime();
                        // The server time is UTC, so the local offset at this moment is added to
                        // store a local time.
                        TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                        ms_currentDate = networkDateTime.Add(utcOffset);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    
                    break;
                }
            }
            return ms_currentDate;
        }

        public static float GetRunningTime()
        {
            // Seconds since the process started, measured against the local clock.
            return (float)(DateTime.Now - System.Diagnostics.Process.GetCurrentProcess().StartTime).TotalSeconds;
        }

        public static string GetRunningTimeStamp()
        {
            // N3 gives three decimals with culture-dependent group separators, e.g. "[1,234.568] "
            // in an English culture.
            return "[" + GetRunningTime().ToString("N3") + "] ";
        }
    }
}
