using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using MccDaq;
using System.Threading;

namespace CalmeVia
{
	/// <summary>
	/// Bit-bangs a serial EEPROM and drives motor, LED and buzzer through the board's auxiliary
	/// digital port. setBit drives a line Low and clearBit drives it High, so every "active"
	/// comment must be read against that inversion.
	/// </summary>
	class CalmeVia
	{
		// pci-das08 definitions

		private int CSBit = 3;  // eeprom chip select line. active high
		private int DIBit = 2;  // data into eeprom
		private int DOBit = 2;  // bit that carries data out of eeprom
		private int SKBit;  // clocking line for the eeprom
		private int MotorBit = 1;  // when 1, motor is on
		private int BuzzerBit; // when 0, on
		private int LEDBit = 2; // active low
		// digital read port bits
		private int refBit;  // when 0, sensing reference mark
		private int buttonBit = 1; // 0 when pushed

		#region Properties

		// user requested properites
		public String Model { get; set; }
		public String SN { get; set; }
		public string WL1 { get; set; }
		public string WL2 { get; set; }
		public string WL3 { get; set; }
		public string Gain { get; set; }
		public double rdrGain { get; set; }



		// measurements

		public double A1 { get; private set; }
		public double A2 { get; private set; }
		public double A3 { get; private set; }


		// calculated
		public double MeasurementWL1 { get; private set; }
		public double MeasurementWL2 { get; private set; }

		// quasi-raw readings
		public int raw1 { get; private set; }
		public int raw2 { get; private set; }
		public int raw3 { get; private set; }

		#endregion

		#region Private variables

		private MccBoard pBoard;
		private MccDaq.ErrorInfo ulstat;
		private bool pleaseZero = false;

		// stored readings are zero for linear, 2-4 for three channel mode.  3-4 indicate WL1 and WL2 sum all three channels, 
		// while 1 and 2 are individual unsummed channels.

		double[] reading = new double[4];
		double[] zero = new double[4];

		private Thread datastream;
		#endregion

		private void bumpSK()
		{
			// make a pulse on the SK line
			setBit(SKBit);
			clearBit(SKBit);
		}

		private void sendByte(byte data)
		{
			// Mask starts at the top bit, so bytes go out most significant bit first; getByte
			// assembles them in the same order.
			byte n = 0x80;
			clearBit(SKBit); // make sure clock is low
			for (int i = 0; i < 8; i++)
			{
				if ((n & data) != 0)
				{
					setBit(DIBit);
				}
				else
				{
					clearBit(DIBit);
				}
				bumpSK();
				n = (byte)(n >> 1);
			}
			clearBit(DIBit); // make sure data stays low until next round
		}

		private void sendOpcode(byte code)
		{
			setBit(CSBit); // put chip on standby
			clearBit(DIBit); // leave DI low for a second for reassurance
			bumpSK(); // clock the CS high
			setBit(DIBit); // make sure chip is in a standby state
			bumpSK(); // clock the CS high
			sendByte(code);
		}

		/// <summary>
		/// Returns true when the DO line reads Low, the opposite sense of the raw pin level.
		/// </summary>
		private bool getDO()
		{
			DigitalLogicState bit;
			pBoard.DBitIn(DigitalPortType.AuxPort, DOBit, out bit);
			if (bit == DigitalLogicState.High)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		private byte getByte()
		{
			byte dataIn = 0x00;
			for (int i = 0; i < 8; i++)
			{
				// The clock pulse comes before sampling, so each bit is read after the edge that
				// presents it.
				bumpSK();
				dataIn = (byte)(dataIn << 1);
				if (getDO() == true)
				{
					dataIn++;
				}
			}
			return dataIn;
		}

		private void readEEPROMreg(int reg, out byte w0, out byte w1)
		{
			// Read opcode is 0x80 plus the register, so reg must stay below 0x80 or Convert.ToByte
			// overflows past 255.
			byte opcode = Convert.ToByte(0x80 + reg);
			clearBit(CSBit);
			clearBit(DIBit); // leave data input low
			clearBit(SKBit); // and clock input low
			sendOpcode(opcode); // with the read opcode
			w0 = getByte();
			w1 = getByte();
			clearBit(CSBit); // deactivate the i/o
		}

		private string readEEPROM()
		{
			char[] s = new char[64];
			// Each register call yields two bytes, so addr steps by 2 and the 64-character buffer
			// is filled in 32 reads.
			for (int addr = 0; addr < 64; addr = addr + 2)
			{
				byte w0, w1;
				readEEPROMreg(addr, out w0, out w1);
				setBit(SKBit);
				s[addr] = Convert.ToChar(w0);
				s[addr + 1] = Convert.ToChar(w1);
			}
			return new string(s); // ok, so to write it will also need a 64 character input string.
		}

		private void writeEEPROMreg(int reg, byte a, byte b)
		{
			clearBit(CSBit);
			clearBit(DIBit); // leave data input low
			clearBit(SKBit); // and clock input low
			// Write-enable has to precede the erase and write opcodes, and 0x00 afterwards
			// disables writes again.
			byte opcode = 0x30; // wen the chip
			sendOpcode(opcode);
			clearBit(CSBit); // deactivate the i/o

			// first erase the register you want to use
			Thread.Sleep(1);
			// Erase (0xc0 + reg) must complete before the write (0x40 + reg), hence the wait
			// between them.
			opcode = Convert.ToByte(0xc0 + reg);
			sendOpcode(opcode);
			eepromSelfDelay(); // gets you to last clock for r/w operations
			opcode = Convert.ToByte(0x40 + reg);
			sendOpcode(opcode);
			sendByte(a);
			sendByte(b);
			eepromSelfDelay(); // gets you to last clock for r/w operations

			opcode = 0x00; // write-disable the chip
			sendOpcode(opcode);
			clearBit(CSBit); // deactivate the i/o
		}

		/// <summary>
		/// Toggles CS and polls DO until it reads true. The loop has no timeout, so a chip that
		/// never signals ready hangs the caller.
		/// </summary>
		private void eepromSelfDelay()
		{
			// this actually waits for the EEPROM to cycle this is not a timing subroutine
			do
			{
				clearBit(CSBit);
				setBit(CSBit);
			}
			while (getDO() == false);
			clearBit(CSBit);
		}

		/// <summary>
		/// The string must hold at least 64 characters or Substring throws, and each character must
		/// fit in a byte or Convert.ToByte throws.
		/// </summary>
		private void EEPROMWrite(string s)
		{
			for (int addr = 0; addr < 64; addr = addr + 2)
			{
				byte w0 = Convert.ToByte(Convert.ToChar(s.Substring(addr, 1)));
				byte w1 = Convert.ToByte(Convert.ToChar(s.Substring(addr + 1, 1)));
				writeEEPROMreg(addr, w0, w1);
			}
		}

		/// <summary>
		/// Initializes reader to read the specified dosimeter model number.
		/// </summary>
		/// <param name="model">Model of the dosimeter to read.  See Constants for possible values</param>
		public CalmeVia(string model)
		{

			// Boards are tried from 0 through NumBoards inclusive. The first DAS08 whose analog
			// read succeeds wins, and Run never returns to this loop because it exits the
			// application.
			try
			{
				int boardtype;
				Form splash = new SplashScreen();
				// loop and check the board configuration
				for (int bn = 0; bn <= GlobalConfig.NumBoards; bn++)
				{
					// configure the device (InstaCal may be used for this step)
					// allocate an MccBoard object for this device

					pBoard = new MccBoard(bn);

					// read the board type

					ulstat = pBoard.BoardConfig.GetBoardType(out boardtype);

					// see if it's a PCI-DAS08; a dummy read will tell us

					if (pBoard.BoardName.Contains("DAS08"))
					{
						ushort x;
						// A throwaway read on channel 0 proves the card actually responds, not
						// just that it is configured.
						ErrorInfo v2 = pBoard.AIn(0, Range.Bip5Volts, out x);
						if (v2.Value == ErrorInfo.ErrorCode.NoErrors)
						{
							ParseEeprom();
							splash.Close();
							Run(); // start the reader
							return;
						}
						else
						{
							MessageBox.Show("DAS08 card reported as Board " + bn.ToString() + " but does not respond.  pBoard.AIn returned error " + v2.ToString() + ".   Attempting other board numbers.", "Board Initialization Caution");
						}
					}
				}
			}
			catch (ArgumentNullException)
			{
				//Do nothing - treat this like a PCI-DAS08 was not found.
			}

			// no board detected; tell user and close out application

			MessageBox.Show("PCI-DAS08 card not found.  Please make sure the board is installed and then run InstaCal. Close InstaCal before running this program again.", "Check Board");
			// Reached only when no responding DAS08 was found or an ArgumentNullException was
			// raised during the search.
			Application.Exit();
		}

		private void ParseEeprom()
		{
			// initialize variables, now that we know we have a reader
			// Read the Model and SN from EEPROM

			string s = readEEPROM();
			// EEPROM layout: model 0-5, serial 6-9, gain 10-12, wavelengths 13-15, 16-18 and
			// 19-21.
			Model = s.Substring(0, 6);
			SN = s.Substring(6, 4);
			WL1 = s.Substring(13, 3); // these came from the eprom write program originally 
			WL2 = s.Substring(16, 3);
			WL3 = s.Substring(19, 3);
			try
			{
				rdrGain = CalmeViaProgram.Default.Gain;
				// A gain field that cannot be parsed as a double throws and falls back to the
				// configured default.
				rdrGain = Convert.ToDouble(s.Substring(10, 3));
			}
			catch
			{
				rdrGain = CalmeViaProgram.Default.Gain;  // read from config file
			}
			// A zero gain would make every absorbance divide by zero, so 1.9 is used instead.
			if (rdrGain == 0)
			{
				rdrGain = 1.9;
			}
		}

		/// <summary>
		/// This event indicates new data is available
		/// </summary>
		public event EventHandler<EVTARA200EventArgs> ReaderDataChanged;

		/// <summary>
		/// Dumps raw data from the reader, then exits the application
		/// </summary>
		public void Run()
		{
			// create the subsidiary data stream
			datastream = new Thread(DataGatheringThread);
			datastream.IsBackground = true;
			// Forces the first full set of readings to become the zero reference.
			pleaseZero = true;
			clearBit(MotorBit); // enable the motor
			clearBit(CSBit); // enable the eeprom reader
			setBit(LEDBit);
			Thread.Sleep(100);
			datastream.Start(); // the disc turns only while the motor runs
			// Blocks until two dumps of 10000 samples each are taken and the save dialog closes,
			// then the application exits.
			PerformDataDump(); // dump some raw data
			setBit(MotorBit); // turn off motor
			Application.Exit();
		}

		/// <summary>
		/// Kills the reader, halting the data thread.
		/// </summary>
		public void Pause()
		{
			datastream.Abort();
			setBit(MotorBit); // turn the motor off
		}

		public void PerformDataDump()
		{
			List<rawData> r1 = DataDump();
			// With a 1 ms sleep per sample, this second dump spans at least about 10 s, against
			// the unpaced first dump.
			List<rawData> r2 = DataDump(msDelay: 1); // force trigger events
			SaveFileDialog fdg = new SaveFileDialog();
			fdg.DefaultExt = "csv";
			fdg.Title = "Save EVTARA-200 raw data";
			if (fdg.ShowDialog() == DialogResult.OK)
			{
				using (System.IO.StreamWriter f = new System.IO.StreamWriter(fdg.FileName))
				{
					foreach (rawData r in r1)
					{
						// The reference flag is written as 100 or 0 so it plots on the same axis
						// as the ADC counts.
						f.WriteLine(String.Format("{0}, {1}, {2}", r.msTiming, r.adc, (r.ReferenceMark ? 100 : 0)));

					}
					f.WriteLine();
					foreach (rawData r in r2)
					{
						f.WriteLine(String.Format("{0}, {1}, {2}", r.msTiming, r.adc, (r.ReferenceMark ? 100 : 0)));
					}
				}
			}
		}

		/// <summary>
		/// Sets the zero point as a new reading.
		/// </summary>
		public void Zero()
		{
			pleaseZero = true;
		}


		/// <summary>
		/// DOut writes 0 to the whole port, which drives every line Low.
		/// </summary>
		~CalmeVia()
		{
			// turn off motor control and spindle
			pBoard.DOut(MccDaq.DigitalPortType.AuxPort, 0);
		}

		private void setBit(int bit)
		{
			pBoard.DBitOut(DigitalPortType.AuxPort, bit, DigitalLogicState.Low);
		}

		private void clearBit(int bit)
		{
			pBoard.DBitOut(DigitalPortType.AuxPort, bit, DigitalLogicState.High);
		}

		private bool getBit(int bit)
		{
			DigitalLogicState bitValue;
			ulstat = pBoard.DBitIn(DigitalPortType.AuxPort, bit, out bitValue);
			if (bitValue == DigitalLogicState.Low)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public void FlashLED()
		{
			Thread ledFlash = new Thread(FlashLEDThread);
			ledFlash.Start();
		}

		void FlashLEDThread()
		{
			clearBit(LEDBit);
			System.Threading.Thread.Sleep(100);
			setBit(LEDBit);
		}

		public void Beep()
		{
			Thread beeper = new Thread(BeepThread);
			beeper.Start();
		}

		void BeepThread()
		{
			clearBit(BuzzerBit);
			System.Threading.Thread.Sleep(50);
			setBit(BuzzerBit);
		}

		public void LEDOn()
		{
			clearBit(LEDBit);
		}

		public void LEDOff()
		{
			setBit(LEDBit);
		}

		public void BuzzerOn()
		{
			clearBit(BuzzerBit); // low is on
		}

		public void BuzzerOff() // low is on
		{
			setBit(BuzzerBit); // high is off
		}

		/// <summary>
		/// Busy-waits with no timeout, so a stopped motor or a missing reference mark hangs here.
		/// </summary>
		private void WaitForEndOfReferenceMark()
		{
			// coming out of this function, we can guarantee we are NOT into a reference pulse
			// wait until we're into a reference pulse
			do
			{
			}
			while (!IsAtReferencePosition());
			// wait until we're out of it
			do
			{
			}
			while (IsAtReferencePosition());
		}


		private double GetMaxAverage(int numberToAverage)
		{
			int max_length = 500;

			// linear moving-sum averaging

			int[] adcMoving = new int[max_length + numberToAverage];
			ushort x;
			long adcSum = 0;
			long curMax = 0;
			for (int i = 0; i < numberToAverage; i++)
			{
				adcMoving[i] = 0;
			}
			// The loop starts at numberToAverage + 1, leaving one slot unused, and subtracts the
			// zeroed leading slots while the window first fills.
			for (int i = numberToAverage + 1; i < numberToAverage + max_length; i++)
			{
				// read the new data
				x = getAnalog();
				adcMoving[i] = x;
				// add it, subtract out the old value to keep a moving sum of N data points
				adcSum = adcSum + x - adcMoving[i - numberToAverage];
				// Tracks the largest N-sample window sum. With N = 20 and a peak window of 20 ×
				// 2000, the return value is 2000.
				if (adcSum > curMax)
				{
					curMax = adcSum;
				}
				// Returns -1 as soon as the reference mark is seen so a partial window is never
				// reported.
				if (IsAtReferencePosition() == true)
				{
					// if for some reason we've hit the reference mark, abort
					return -1; // return negative to indicate failed average process
				}
			}
			return Convert.ToDouble(curMax) / numberToAverage;
		}

		private void DataGatheringThread()
		{
			//  takes a set of data samples and averages them
			//  rejects samples that are outside acceptable ones

			// discussion of numberToAverage
			// One rotation of the motor is about 1/2 second
			// readings are taken every 1 ms.
			// as such, a single rotation is about 500 data points
			// We want to average 1/2 a rotation, 250 points, and take the
			// highest 250 as the data point
			// Interspersed with the readings will be a reference mark, which will mess up the averaging
			// if we're in there.  As such, we average something about as wide as that, and force
			// resynchronization with the reference mark before we collect data

			int spot; /* 
            1-4 for regular channels, 5-6 for the sums 
            WL1 = 1-3 + 1, or 2 + 3
            WL2 = 2-3 + 1 or 2 + 3
            */
			double dataPoint;

			// Window is 20 samples, narrower than the half rotation described above.
			int numberToAverage = 20;
			MeasurementTrend trend1 = new MeasurementTrend(10, 5.0);
			MeasurementTrend trend2 = new MeasurementTrend(10, 5.0);
			MeasurementTrend trend3 = new MeasurementTrend(10, 5.0);
			// continuously read and average samples

			spot = 0; // which of the 4 data points we are doing

			while (true)
			{
				WaitForEndOfReferenceMark();
				dataPoint = GetMaxAverage(numberToAverage);
				// Any interrupted average restarts the four-slot cycle, so the slots stay aligned
				// to the reference mark.
				while (dataPoint == -1)
				{ // we averaged too much and caught a reference mark.   back up to spot 0 and start over
					spot = 0;
					WaitForEndOfReferenceMark();
					dataPoint = GetMaxAverage(numberToAverage);
				}
				reading[spot] = dataPoint;
				// take the next reading
				spot++;
				if (spot >= 4)
				{ // if you have all four readings...
				  // force summed readings
					reading[1] = trend1.Add(reading[1]);
					reading[2] = trend2.Add(reading[2]);
					reading[3] = trend3.Add(reading[3]);
					// if we need to zero, do it
					if (pleaseZero == true)
					{ // if you're in  linear mode, make sure to zero, then set the global pleaseZero false
						zero[1] = reading[1];
						zero[2] = reading[2];
						zero[3] = reading[3];
						pleaseZero = false;
					}
					raw1 = (int)reading[1];
					raw2 = (int)reading[2];
					raw3 = (int)reading[3];
					// calculate A3, A2 in three channel mode and EVTARA100 mode
					spot = 0;
					// 409.5 is the count divisor applied before gain. With zero 3000, reading 2181
					// and gain 1.9: 819/409.5 = 2, giving about 1.05.
					A1 = ((zero[1] - reading[1]) / 409.5) / rdrGain;
					A2 = ((zero[2] - reading[2]) / 409.5) / rdrGain;
					A3 = ((zero[3] - reading[3]) / 409.5) / rdrGain;
					// calculate WL1 and WL2 and update those, too
					MeasurementWL1 = A1 - A3;
					// Both wavelength results are differences against the third channel.
					MeasurementWL2 = A2 - A3; // yes we really DO subtract A3 from A2 here...
					if (ReaderDataChanged != null)
					{
						ReaderDataChanged(this, new EVTARA200EventArgs());
					}




				}
			}
		}

		/// <summary>
		/// Samples as fast as the board allows unless msDelay is nonzero; timestamps come from the
		/// stopwatch in milliseconds.
		/// </summary>
		private List<rawData> DataDump(int numPoints = 10000, int msDelay = 0)
		{
			List<rawData> r = new List<rawData>(numPoints);
			Stopwatch sw = new Stopwatch();
			sw.Start();
			while (r.Count < numPoints)
			{
				r.Add(new rawData(sw.ElapsedMilliseconds, IsAtReferencePosition(), getAnalog()));
				if (msDelay != 0)
				{
					System.Threading.Thread.Sleep(msDelay);
				}
			}
			return r;
		}

		public bool IsButtonPushed()
		{
			return getBit(buttonBit); // if 0, button is depressed
		}

		public bool IsDosimterPresent()
		{
			ushort dosi;
			ulstat = pBoard.AIn(7, Range.Bip5Volts, out dosi);
			// Channel 7 above 3000 counts means a dosimeter is present.
			if (dosi > 3000)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool IsAtReferencePosition()
		{
			return getBit(refBit);
		}

		private ushort getAnalog()
		{
			ushort get_analog;
			ulstat = pBoard.AIn(0, Range.Bip5Volts, out get_analog);
			return get_analog;
		}
	}
}
