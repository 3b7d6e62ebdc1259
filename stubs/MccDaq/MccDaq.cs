// Stand-in for Measurement Computing's MccDaq library and the PCI-DAS08 board behind it:
// no board or driver exists here. It simulates, at the levels the program reads and drives,
// the boards listed in MCCDAQ_BOARDS, the reader's 93C46 EEPROM (image file MCCDAQ_EEPROM),
// the motor and its disc, the button (MCCDAQ_BUTTON) and the analog channels (MCCDAQ_AIN).
using System;
using System.Diagnostics;
using System.IO;

namespace MccDaq
{
    /// <summary>
    /// Only Bip5Volts is declared here, while the real Range enum lists many ranges; AIn below
    /// ignores the range anyway.
    /// </summary>
    public enum Range { Bip5Volts }

    public enum DigitalPortType { AuxPort }

    public enum DigitalLogicState { Low, High }

    public class ErrorInfo
    {
        public enum ErrorCode { NoErrors, BadBoard }

        public ErrorCode Value { get; private set; }

        public ErrorInfo(ErrorCode value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public static class GlobalConfig
    {
        internal static string[] BoardNames()
        {
            string boards = Environment.GetEnvironmentVariable("MCCDAQ_BOARDS");
            return string.IsNullOrEmpty(boards) ? new string[0] : boards.Split(',');
        }

        public static int NumBoards
        {
            get { return BoardNames().Length; }
        }
    }

    public class BoardConfig
    {
        private readonly MccBoard board;

        internal BoardConfig(MccBoard board)
        {
            this.board = board;
        }

        public ErrorInfo GetBoardType(out int boardType)
        {
            // Every named board reports type 1 in this stub, whereas the real library returns each
            // model's own type ID; 0 still marks no board.
            boardType = board.BoardName == "" ? 0 : 1;
            return board.Status();
        }
    }

    public class MccBoard
    {
        private const int MarkMs = 20;   // the reference mark passes in 20 ms
        private const int TurnMs = 500;  // of each 500 ms turn of the disc

        private readonly object port = new object();
        private readonly ushort[] words = new ushort[64];
        private readonly Stopwatch motorTime = new Stopwatch();

        // EEPROM lines as the chip sees them, and its command state
        private bool cs, sk, di, dataOut, started, reading;
        private int commandBits, command, outCount;

        public string BoardName { get; private set; }
        public BoardConfig BoardConfig { get; private set; }

        public MccBoard(int boardNumber)
        {
            string[] names = GlobalConfig.BoardNames();
            BoardName = boardNumber >= 0 && boardNumber < names.Length ? names[boardNumber].Trim() : "";
            BoardConfig = new BoardConfig(this);
            byte[] image = new byte[128];
            for (int i = 0; i < image.Length; i++)
            {
                image[i] = 0xFF; // erased chip
            }
            string file = Environment.GetEnvironmentVariable("MCCDAQ_EEPROM");
            if (!string.IsNullOrEmpty(file))
            {
                byte[] data = File.ReadAllBytes(file);
                Array.Copy(data, image, Math.Min(data.Length, image.Length));
            }
            for (int w = 0; w < words.Length; w++)
            {
                words[w] = (ushort)((image[2 * w] << 8) | image[2 * w + 1]);
            }
        }

        internal ErrorInfo Status()
        {
            return new ErrorInfo(BoardName == "" ? ErrorInfo.ErrorCode.BadBoard : ErrorInfo.ErrorCode.NoErrors);
        }

        /// <summary>
        /// The range argument is ignored and the count comes straight from the MCCDAQ_AIN list, so
        /// no gain is applied as a real board would.
        /// </summary>
        public ErrorInfo AIn(int channel, Range range, out ushort dataValue)
        {
            string levels = Environment.GetEnvironmentVariable("MCCDAQ_AIN") ?? "";
            string[] counts = levels.Split(',');
            string count = channel < counts.Length ? counts[channel].Trim() : "";
            dataValue = 0;
            if (BoardName != "" && count != "")
            {
                dataValue = ushort.Parse(count);
            }
            return Status();
        }

        public ErrorInfo DBitIn(DigitalPortType portType, int bitNum, out DigitalLogicState bitValue)
        {
            bool high = true;
            lock (port)
            {
                if (bitNum == 0)
                {
                    high = motorTime.ElapsedMilliseconds % TurnMs >= MarkMs; // Low on the mark
                }
                else if (bitNum == 1)
                {
                    high = Environment.GetEnvironmentVariable("MCCDAQ_BUTTON") != "1"; // Low while pushed
                }
                else if (bitNum == 2)
                {
                    high = !dataOut; // the chip's 1 on DO reads Low
                }
            }
            bitValue = high ? DigitalLogicState.High : DigitalLogicState.Low;
            return Status();
        }

        /// <summary>
        /// The port type is ignored here and in DBitIn: every call acts on the same simulated
        /// lines, unlike the real library, which addresses the named port.
        /// </summary>
        public ErrorInfo DBitOut(DigitalPortType portType, int bitNum, DigitalLogicState bitValue)
        {
            if (BoardName != "")
            {
                SetLine(bitNum, bitValue == DigitalLogicState.High);
            }
            return Status();
        }

        /// <summary>
        /// Only the low four bits reach simulated lines; the real DOut writes the whole port value.
        /// </summary>
        public ErrorInfo DOut(DigitalPortType portType, short dataValue)
        {
            for (int line = 0; BoardName != "" && line < 4; line++)
            {
                SetLine(line, (dataValue & (1 << line)) != 0);
            }
            return Status();
        }

        private void SetLine(int line, bool high)
        {
            lock (port)
            {
                bool chip = !high; // every EEPROM line reaches the chip inverted
                if (line == 0)
                {
                    if (chip && !sk && cs)
                    {
                        Clock();
                    }
                    sk = chip;
                }
                else if (line == 1)
                {
                    if (high)
                    {
                        motorTime.Start();
                    }
                    else
                    {
                        motorTime.Stop();
                    }
                }
                else if (line == 2)
                {
                    di = chip;
                }
                else if (line == 3)
                {
                    cs = chip;
                    if (!cs)
                    {
                        started = reading = dataOut = false;
                    }
                }
            }
        }

        // one rising SK edge while CS is 1
        private void Clock()
        {
            if (reading)
            {
                // the word's 16 bits, most significant first
                dataOut = outCount < 16 && (words[command & 0x3F] >> (15 - outCount) & 1) == 1;
                outCount++;
            }
            else if (!started)
            {
                started = di;
                commandBits = command = 0;
            }
            else
            {
                command = (command << 1) | (di ? 1 : 0);
                if (++commandBits == 8 && command >> 6 == 2)
                {
                    reading = true; // READ: a dummy 0 comes first
                    dataOut = false;
                    outCount = 0;
                }
            }
        }
    }
}
