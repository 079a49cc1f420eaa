/*
 * Builds one flash image from a default firmware file and an optional OTA firmware file, and runs
 * JLink.exe to download, erase or dump flash. The file pickers accept a path only if the file
 * carries a fixed signature. The text-change and mouse handlers redraw a canvas sketch of the
 * flash layout, and okExec assembles and writes the output buffer. dft_size_align and flash_size
 * are shared: defaultChange, okExec, flashSizeChanged and OnInitialized set them, and the drawing
 * and offset clamping read them. OnInitialized restores the controls from setting.xml and looks up
 * the J-Link install path, which the three J-Link handlers need; OnClosed writes the same elements
 * back in the same order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Diagnostics;

namespace MPbinary
{
	/// <summary>
	/// MainWindow.xaml 的互動邏輯
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Default image length rounded up to a 0x1000 boundary, which is also the lowest OTA
		/// offset that does not overlap it. It starts at 0, so no overlap is reported before a
		/// default file is known.
		/// </summary>
		long dft_size_align = 0;
		/// <summary>
		/// Flash size in bytes; 1048576 is entry 0 of the size list used in OnInitialized and
		/// flashSizeChanged.
		/// </summary>
		long flash_size = 1048576;
		/// <summary>
		/// Stays null when no J-Link install path was found, and each J-Link handler then returns
		/// at once.
		/// </summary>
		string jlinkpathString = null;
		/// <summary>
		/// Folder where the generated J-Link command scripts are written.
		/// </summary>
		string tmppathString = null;
		public MainWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// csum ORs together the XOR of each byte pair, so one mismatched bit anywhere makes it
		/// nonzero. If the dialog is cancelled, FileName is empty, File.Open throws, and the empty
		/// catch leaves the text box as it was.
		/// </summary>
		private void openFile(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.ShowDialog();

			try
			{
				int i;
				int csum = 0;
				byte[] ota_header = new byte[] { 0x99, 0x99, 0x96, 0x96, 0x3F, 0xCC, 0x66, 0xFC, 0xC0, 0x33, 0xCC, 0x03, 0xE5, 0xDC, 0x31, 0x62, };
				byte[] check_buf = new byte[0x40];
				System.IO.FileStream checkbin = System.IO.File.Open(dlg.FileName, FileMode.Open);
				// Only the first 16 of the 0x40 bytes read are compared. The file is accepted when
				// every one of them matches.
				checkbin.Read(check_buf, 0, 0x40);
				checkbin.Close();
				for (i = 0; i < 16; i++)
				{
					csum |= ota_header[i] ^ check_buf[i];
				}
				if(csum == 0)
				{
					normalFileName.Text = dlg.FileName;
				}
				else
				{
					MessageBox.Show("Default firmware is not valid");
					normalFileName.Text = "";
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Compares six bytes at file offset 0x14 with sig; 32 bytes are read but only the first
		/// six are tested. Each char ^ byte becomes an int, so the same OR-of-XOR test applies.
		/// </summary>
		private void openFileOTA(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.ShowDialog();

			try
			{
				System.IO.FileStream fs = System.IO.File.Open(dlg.FileName, FileMode.Open);
				char[] sig = new char[6] {'R','T','K','W','i','n'};
				byte[] buf = new byte[0x40];
				int csum = 0;
				int i;

				fs.Seek(0x14, SeekOrigin.Begin);
				fs.Read(buf, 0, 32);
				fs.Close();
				for (i = 0; i < 6; i++)
				{
					csum |= sig[i] ^ buf[i];
				}
				if (csum == 0)
				{
					otaFileName.Text = dlg.FileName;
				}
				else
				{
					MessageBox.Show("Upgraded firmware is not valid");
					otaFileName.Text = "";
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// A cancelled dialog returns an empty FileName, which clears the text box.
		/// </summary>
		private void saveFileBrowse(object sender, RoutedEventArgs e)
		{
			SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.ShowDialog();

			saveFileName.Text = dlg.FileName;
		}

		/// <summary>
		/// Every input step records failure in ret instead of returning, so all error messages can
		/// show. The image is built only when all steps succeed: a buffer of OTA_offset plus the
		/// OTA length, filled with 0xFF, the default image at 0, the OTA image at OTA_offset, and
		/// fixed fields patched in.
		/// </summary>
		private void okExec(object sender, RoutedEventArgs e)
		{
			int trigCtrl = 0, trigCtrl2 = 0;
			bool ret = true;
			System.IO.FileStream fileStream = null;
			System.IO.FileStream fileOTA = null;
			System.IO.FileStream saveFile = null;

			try
			{
				fileStream = System.IO.File.Open(normalFileName.Text, System.IO.FileMode.Open);
				saveFile = System.IO.File.Open(saveFileName.Text, System.IO.FileMode.OpenOrCreate);
			}
			catch
			{
				MessageBox.Show("file name invalid");
				ret = false;
			}

			try
			{
				fileOTA = System.IO.File.Open(otaFileName.Text, System.IO.FileMode.Open);
			}
			catch
			{
				// An empty OTA name is allowed. fileOTA stays null and the output holds only the
				// default image and the patched fields.
				if (otaFileName.Text != "")
				{
					MessageBox.Show("file name invalid");
					ret = false;
				}
			}


			//check trigger settings
			if (trig1Check.IsChecked == true)
			{
				// Trigger byte: level in bit 7, port from bit 4, pin in the low bits. For example,
				// level 1, port 2, pin 3 gives 0x80 | 0x20 | 0x03 = 0xA3. 0xFF marks a disabled
				// trigger.
				trigCtrl |= trig1LevelCombo.SelectedIndex << 7;
				trigCtrl |= trig1PortCombo.SelectedIndex << 4;
				trigCtrl |= trig1PinCombo.SelectedIndex;
			}
			else
			{
				trigCtrl = 0xFF;
			}

			if (trig2Check.IsChecked == true)
			{
				trigCtrl2 |= trig2LevelCombo.SelectedIndex << 7;
				trigCtrl2 |= trig2PortCombo.SelectedIndex << 4;
				trigCtrl2 |= trig2PinCombo.SelectedIndex;
			}
			else
			{
				trigCtrl2 = 0xFF;
			}

			//Get OTA image offset
			long OTA_offset = 0;
			try
			{
				// Decimal is tried first, then base 16, which also accepts a "0x" prefix. So
				// "0x8000" gives 32768, while "4096" is read as decimal 4096.
				OTA_offset = System.Convert.ToInt32(offsetOTA.Text);
			}
			catch
			{
				try
				{
					OTA_offset = System.Convert.ToInt32(offsetOTA.Text, 16);
				}
				catch
				{
					MessageBox.Show("offset invalid");
					ret = false;
				}
			}
				
			if (ret == true)
			{
				int otaLength = 0;
				System.IO.FileInfo fi = new System.IO.FileInfo(normalFileName.Text);
				
				try
				{
				// An empty or missing OTA path makes Length throw, and otaLength stays 0.
				System.IO.FileInfo fiOTA = new System.IO.FileInfo(otaFileName.Text);
				otaLength = (int)fiOTA.Length;
				}
				catch
				{

				}
				// For example, a 0x5123-byte default image aligns to 0x6000.
				dft_size_align = (fi.Length + 0x0FFF) & ~(long)0x0FFF;
				
				if (OTA_offset < dft_size_align)
				{
					MessageBox.Show("OTA Image overlap Default Image");
					fileStream.Close();
					saveFile.Close();
					if (fileOTA != null)
						fileOTA.Close();
					return;
				}

				// For example, offset 0x6000 with a 0x2000-byte OTA file gives a 0x8000-byte
				// output.
				long saveLength = OTA_offset + otaLength;

				byte[] saveBuffer = new byte[saveLength];
				int i;
				for (i = 0; i < saveLength; i++)
					saveBuffer[i] = 0xFF;
				fileStream.Read(saveBuffer, 0, (int)fi.Length);
				if(fileOTA != null)
					fileOTA.Read(saveBuffer, (int)OTA_offset, otaLength);
				// Written after the default image is copied, so these bytes replace what the image
				// held there. The offset goes in little-endian at 0x9000 to 0x9003, and the two
				// trigger bytes at 0x9008 and 0x9009.
				saveBuffer[0x9000] = (byte)(OTA_offset);
				saveBuffer[0x9001] = (byte)(OTA_offset >> 8);
				saveBuffer[0x9002] = (byte)(OTA_offset >> 16);
				saveBuffer[0x9003] = (byte)(OTA_offset >> 24);
				saveBuffer[0x9008] = (byte)(trigCtrl);
				saveBuffer[0x9009] = (byte)(trigCtrl2);
				//OTA part
				if (fileOTA != null)
				{
					// A fixed eight-byte pattern is written over bytes 8 to 15 of the OTA image.
					saveBuffer[OTA_offset + 8] = 0x38;
					saveBuffer[OTA_offset + 9] = 0x31;
					saveBuffer[OTA_offset + 10] = 0x39;
					saveBuffer[OTA_offset + 11] = 0x35;
					saveBuffer[OTA_offset + 12] = 0x38;
					saveBuffer[OTA_offset + 13] = 0x37;
					saveBuffer[OTA_offset + 14] = 0x31;
					saveBuffer[OTA_offset + 15] = 0x31;

					// Little-endian 16-bit value from bytes 0x18 and 0x19 of the default image,
					// times 0x400. Bytes 0x20, 0x00 give 32 * 0x400 = 0x8000, and a second fixed
					// pattern goes to bytes 8 to 15 at that position.
					int image1_len = ((saveBuffer[0x19] << 8) | (saveBuffer[0x18]))*0x400;

					saveBuffer[image1_len + 8] = 0x30;
					saveBuffer[image1_len + 9] = 0x31;
					saveBuffer[image1_len + 10] = 0x39;
					saveBuffer[image1_len + 11] = 0x35;
					saveBuffer[image1_len + 12] = 0x38;
					saveBuffer[image1_len + 13] = 0x37;
					saveBuffer[image1_len + 14] = 0x31;
					saveBuffer[image1_len + 15] = 0x31;
				}

				// OpenOrCreate does not truncate, so SetLength drops any tail left from a longer
				// earlier file.
				saveFile.SetLength(saveLength);
				saveFile.Write(saveBuffer, 0, (int)saveLength);
				saveFile.Close();
				fileStream.Close();
				if (fileOTA != null)
					fileOTA.Close();

				MessageBox.Show("Done");
			}
			else
			{
				// Closes whichever streams opened before a later step failed.
				if (fileStream != null)
					fileStream.Close();
				if (saveFile != null)
					saveFile.Close();
				if (fileOTA != null)
					fileOTA.Close();
			}
		}

		/// <summary>
		/// ReadElementContentAsString reads elements in sequence, so they must appear in exactly
		/// the order OnClosed writes them. A missing or reordered element throws, and the empty
		/// catch leaves the remaining controls at their defaults. The J-Link lookup still runs
		/// afterwards.
		/// </summary>
		private void OnInitialized(object sender, EventArgs e)
		{
			XmlReader reader = null;
			try
			{
				string settingPath = "setting.xml";
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreWhitespace = true;
				reader = XmlReader.Create(settingPath, settings);

				reader.MoveToContent();
				reader.ReadStartElement("setting", "");
				string data = reader.ReadElementContentAsString("FlashSize", "");
				// FlashSize holds a list index, not a byte count; index 2 selects 4194304.
				flashSizeCombo.SelectedIndex = System.Convert.ToInt32(data);
				long[] size_list = new long[] { 1048576, 2097152, 4194304, 8388608 };
				flash_size = size_list[flashSizeCombo.SelectedIndex];
				normalFileName.Text = reader.ReadElementContentAsString("DefaultFwPath", "");
				otaFileName.Text = reader.ReadElementContentAsString("OTAFwPath", "");
				saveFileName.Text = reader.ReadElementContentAsString("SaveFwPath", "");
				offsetOTA.Text = reader.ReadElementContentAsString("OTAOffset", "");
				data = reader.ReadElementContentAsString("Trigger1Ena", "");
				trig1Check.IsChecked = System.Convert.ToBoolean(data);
				data = reader.ReadElementContentAsString("Trigger1Level", "");
				trig1LevelCombo.SelectedIndex = System.Convert.ToInt32(data);
				data = reader.ReadElementContentAsString("Trigger1Port", "");
				trig1PortCombo.SelectedIndex = System.Convert.ToInt32(data);
				data = reader.ReadElementContentAsString("Trigger1Pin", "");
				trig1PinCombo.SelectedIndex = System.Convert.ToInt32(data);
				data = reader.ReadElementContentAsString("Trigger2Ena", "");
				trig2Check.IsChecked = System.Convert.ToBoolean(data);
				data = reader.ReadElementContentAsString("Trigger2Level", "");
				trig2LevelCombo.SelectedIndex = System.Convert.ToInt32(data);
				data = reader.ReadElementContentAsString("Trigger2Port", "");
				trig2PortCombo.SelectedIndex = System.Convert.ToInt32(data);
				data = reader.ReadElementContentAsString("Trigger2Pin", "");
				trig2PinCombo.SelectedIndex = System.Convert.ToInt32(data);						
			}
			catch
			{

			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			try
			{
				string appRoot = "Software\\SEGGER\\J-Link";
				Microsoft.Win32.RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser;
				Microsoft.Win32.RegistryKey appSubKey = currentUser.OpenSubKey(appRoot);


				// A missing key leaves jlinkpathString null with no message. A missing InstallPath
				// value makes Trim throw, which shows the message instead.
				if (appSubKey != null)
				{
					jlinkpathString = (string)appSubKey.GetValue("InstallPath");
					// Trim drops NUL characters at either end, and Replace drops any left inside.
					jlinkpathString = jlinkpathString.Trim(new char[] { (char)0 });
					jlinkpathString = jlinkpathString.Replace("\0", "");
				}

				tmppathString = System.IO.Path.GetTempPath();
			}
			catch
			{
				MessageBox.Show("J-Link driver not found in this machine");
			}
		}

		/// <summary>
		/// Element names and order must match what OnInitialized reads. IsChecked writes "True" or
		/// "False", which Convert.ToBoolean reads back.
		/// </summary>
		private void OnClosed(object sender, EventArgs e)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.OmitXmlDeclaration = true;
			settings.NewLineOnAttributes = true;

			XmlWriter writer = XmlWriter.Create("setting.xml", settings);
			writer.WriteStartElement("setting");
			writer.WriteElementString("FlashSize", flashSizeCombo.SelectedIndex.ToString());
			writer.WriteElementString("DefaultFwPath", normalFileName.Text);
			writer.WriteElementString("OTAFwPath", otaFileName.Text);
			writer.WriteElementString("SaveFwPath", saveFileName.Text);
			writer.WriteElementString("OTAOffset", offsetOTA.Text);
			writer.WriteElementString("Trigger1Ena", trig1Check.IsChecked.ToString());
			writer.WriteElementString("Trigger1Level", trig1LevelCombo.SelectedIndex.ToString());
			writer.WriteElementString("Trigger1Port", trig1PortCombo.SelectedIndex.ToString());
			writer.WriteElementString("Trigger1Pin", trig1PinCombo.SelectedIndex.ToString());
			writer.WriteElementString("Trigger2Ena", trig2Check.IsChecked.ToString());
			writer.WriteElementString("Trigger2Level", trig2LevelCombo.SelectedIndex.ToString());
			writer.WriteElementString("Trigger2Port", trig2PortCombo.SelectedIndex.ToString());
			writer.WriteElementString("Trigger2Pin", trig2PinCombo.SelectedIndex.ToString());
			writer.WriteEndElement();
			writer.Flush();
			writer.Close();
		}

		/// <summary>
		/// Text that fails both parses leaves input_offset at 0. Pixel position is offset scaled to
		/// the bar: offset 0x80000 on a 1 MiB flash with a 400-pixel bar gives x = 200.
		/// </summary>
		private void offsetChange(object sender, TextChangedEventArgs e)
		{
			long input_offset = 0;
			try
			{
				input_offset = System.Convert.ToInt32(offsetOTA.Text);
			}
			catch
			{
				try
				{
				input_offset = System.Convert.ToInt32(offsetOTA.Text, 16);
				}
				catch
				{				
				}
			}

	
			try
			{
				System.IO.FileInfo fiOTA = new System.IO.FileInfo(otaFileName.Text);
				Canvas.SetLeft(rectOTA, input_offset * rectFlash.Width / flash_size);
				rectOTA.Width = fiOTA.Length * rectFlash.Width / flash_size;
				rectOTA.Visibility = System.Windows.Visibility.Visible;

				// Pulls the offset back so the aligned OTA image ends exactly at flash end. For
				// example, flash 0x100000 with a 0x2345-byte file (aligned 0x3000) gives 0xFD000.
				// The rest of this call uses the clamped value.
				if (input_offset + fiOTA.Length > flash_size)
				{
					input_offset = flash_size - (fiOTA.Length + 0x0FFF & ~(long)0x0FFF);
					offsetOTA.Text = "0x" + input_offset.ToString("X");
				}

				// Flags an offset below the aligned end of the default image, the same rule okExec
				// enforces.
				if (input_offset < dft_size_align)
				{
					offsetError.Content = "Overlap";
					offsetError.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					offsetError.Visibility = System.Windows.Visibility.Hidden;
				}

				long ota_size_align;
				ota_size_align = (fiOTA.Length + 0x0FFF) & ~(long)0x0FFF;
				// The end label uses the aligned OTA size, while the start label repeats the text
				// as typed.
				addrOTAEnd.Content = "0x" + (ota_size_align + input_offset).ToString("X");
				addrOTAEnd.Visibility = System.Windows.Visibility.Visible;
				addrOTAStart.Content = offsetOTA.Text;
				addrOTAStart.Visibility = System.Windows.Visibility.Visible;
			}
			catch
			{
				// A failure such as an empty OTA path hides the labels but leaves rectOTA as it
				// was.
				offsetError.Visibility = System.Windows.Visibility.Hidden;
				addrOTAStart.Visibility = System.Windows.Visibility.Hidden;
				addrOTAEnd.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// Recomputes the aligned default size and fills an empty offset field with it, so the OTA
		/// image defaults to the first free 0x1000 boundary. The end label shows the raw length,
		/// while the rectangle uses the aligned length.
		/// </summary>
		private void defaultChange(object sender, TextChangedEventArgs e)
		{
			try
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(normalFileName.Text);
				dft_size_align = (fi.Length + 0x0FFF) & ~(long)0x0FFF;
				if (offsetOTA.Text == "")
					offsetOTA.Text = "0x" + dft_size_align.ToString("X");
				rectDefault.Width = (dft_size_align) * rectFlash.Width / flash_size;
				rectDefault.Visibility = System.Windows.Visibility.Visible;
				addrDefaultEnd.Content = "0x" + fi.Length.ToString("X");
				addrDefaultEnd.Visibility = System.Windows.Visibility.Visible;
				addrDefaultStart.Content = "0x" + 0.ToString("X");
				addrDefaultStart.Visibility = System.Windows.Visibility.Visible;
			}
			catch
			{
				try
				{
					rectDefault.Visibility = System.Windows.Visibility.Hidden;
					addrDefaultStart.Visibility = System.Windows.Visibility.Hidden;
					addrDefaultEnd.Visibility = System.Windows.Visibility.Hidden;
				}
				catch
				{
						
				}
			}
		}

		/// <summary>
		/// Redraws the OTA rectangle and labels like offsetChange, but returns without drawing when
		/// the offset does not parse. It also does no clamping or overlap check.
		/// </summary>
		private void otaFileChange(object sender, TextChangedEventArgs e)
		{
			long input_offset = 0;
			try
			{
				input_offset = System.Convert.ToInt32(offsetOTA.Text);
			}
			catch
			{
				try
				{
				input_offset = System.Convert.ToInt32(offsetOTA.Text, 16);
				}
				catch
				{
					return;					
				}
			}

			try
			{
				System.IO.FileInfo fiOTA = new System.IO.FileInfo(otaFileName.Text);
				Canvas.SetLeft(rectOTA, input_offset * rectFlash.Width / flash_size);
				rectOTA.Width = fiOTA.Length * rectFlash.Width / flash_size;
				rectOTA.Visibility = System.Windows.Visibility.Visible;

				long ota_size_align;
				ota_size_align = (fiOTA.Length + 0x0FFF) & ~(long)0x0FFF;
				addrOTAEnd.Content = "0x" + (ota_size_align + input_offset).ToString("X");
				addrOTAEnd.Visibility = System.Windows.Visibility.Visible;
				addrOTAStart.Content = offsetOTA.Text;
				addrOTAStart.Visibility = System.Windows.Visibility.Visible;
			}
			catch
			{
				try
				{
					rectOTA.Visibility = System.Windows.Visibility.Hidden;
					addrOTAEnd.Visibility = System.Windows.Visibility.Hidden;
					addrOTAStart.Visibility = System.Windows.Visibility.Hidden;
				}
				catch
				{
								
				}
			}
		}

		/// <summary>
		/// True only between a mouse-down and mouse-up on the OTA rectangle; otaMouseMove acts only
		/// while it is set.
		/// </summary>
		private bool handleOTAMouse = false;
		private void otaMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			handleOTAMouse = true;
		}

		private void otaMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			handleOTAMouse = false;
		}

		private void otaMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (handleOTAMouse)
			{
				// Centres the rectangle on the pointer, clamps it inside the bar, converts pixels
				// back to bytes and rounds up to 0x1000. With a 400-pixel bar and 1 MiB flash, x =
				// 101 gives 264765.44. ToInt32 rounds that to 264765 (0x40A3D), which becomes
				// 0x41000.
				System.Windows.Point p = e.GetPosition(rectFlash);
				double x = p.X - (rectOTA.Width/2);
				if(x < 0)
					x = 0;
				if(x > (rectFlash.Width - rectOTA.Width))
					x = rectFlash.Width - rectOTA.Width;
				int new_offset = System.Convert.ToInt32(x*flash_size/rectFlash.Width);
				new_offset = (new_offset + 0xFFF) & ~0xFFF;
				offsetOTA.Text = "0x" + new_offset.ToString("X");
			}
		}

		/// <summary>
		/// Writes a command script that loads the output file at 0x98000000, then starts JLink.exe
		/// on it. Close releases only this Process object and does not wait for the tool. A path of
		/// 85 or more characters gets a warning, but the download still runs.
		/// </summary>
		private void downloadClick(object sender, RoutedEventArgs e)
		{
			if (jlinkpathString == null) 
				return;
			if (saveFileName.Text.Length >= 85)
			{
				MessageBox.Show("Output PATH or NAME too long\n\nIt may cause some problem on older J-link driver");
			}
			string Commands = "speed auto\n" +
				"loadbin \"" + saveFileName.Text + "\", 0x98000000\n" +
				"exit";
			System.IO.File.WriteAllText(tmppathString + "download.jlink", Commands);

			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.FileName = jlinkpathString + "JLink.exe";
			startInfo.Arguments = "-CommanderScript \"" + tmppathString + "download.jlink\"";
			var jlinkProc = System.Diagnostics.Process.Start(startInfo);
			jlinkProc.Close();
		}

		/// <summary>
		/// Runs a fixed sequence of memory writes and pauses through JLink.exe. Unlike download and
		/// dump, it waits for the process to exit before asking for a reset.
		/// </summary>
		private void eraseClick(object sender, RoutedEventArgs e)
		{
			if (jlinkpathString == null) 
				return;
			string[] commands = {
				"speed auto",
				"w4 0x400002c0 0x110011",
				"Sleep 10",
				"w4 0x40006008 0x0",
				"w4 0x40006000 0x01000000",
				"w1 0x40006060 0x06",
				"w4 0x40006008 0x1",
				"Sleep 10",
				"w4 0x40006008 0x0",
				"Sleep 10",
				"w4 0x40006008 0x0",
				"w4 0x40006000 0x01000000",
				"w1 0x40006060 0x60",
				"w4 0x40006008 0x1",
				"Sleep 10",
				"w4 0x40006008 0x0",
				"Sleep 10000",
				"qc",
				"exit" };
			System.IO.File.WriteAllLines(tmppathString + "erase.jlink", commands);

			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.FileName = jlinkpathString + "JLink.exe";
			startInfo.Arguments = "-CommanderScript \"" + tmppathString + "erase.jlink\"";
			var jlinkProc = System.Diagnostics.Process.Start(startInfo);
			jlinkProc.WaitForExit();
			MessageBox.Show("Please RESET device");
		}

		/// <summary>
		/// savebin reads flash_size bytes starting at 0x98000000 into the output path. The length
		/// is formatted as hex digits with no prefix, so 4 MiB becomes "400000".
		/// </summary>
		private void dumpClick(object sender, RoutedEventArgs e)
		{
			if (jlinkpathString == null) 
				return;
			string[] commands = {
				"speed auto",
				"w4 0x400002c0 0x110011",
				"Sleep 10",
				"savebin \"" + saveFileName.Text + "\", 0x98000000, " + flash_size.ToString("X"),
				"qc",
				"exit" };
			System.IO.File.WriteAllLines(tmppathString + "dump.jlink", commands);

			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.FileName = jlinkpathString + "JLink.exe";
			startInfo.Arguments = "-CommanderScript \"" + tmppathString + "dump.jlink\"";
			var jlinkProc = System.Diagnostics.Process.Start(startInfo);
			jlinkProc.Close();
		}

		/// <summary>
		/// Returns when no size is selected (index -1). Otherwise it rescales the default rectangle
		/// and checks the OTA image against the new size. If the image now runs past the end, the
		/// offset becomes flash_size minus the file length, rounded down to 0x1000; flash 0x100000
		/// with 0x2345 bytes gives 0xFD000. If it still fits, only the OTA rectangle is redrawn.
		/// </summary>
		private void flashSizeChanged(object sender, EventArgs e)
		{
			if (flashSizeCombo.SelectedIndex < 0)
				return;
			long[] size_list = new long[] { 1048576, 2097152, 4194304, 8388608 };
			flash_size = size_list[flashSizeCombo.SelectedIndex];

			rectDefault.Width = dft_size_align * rectFlash.Width / flash_size;
			
			long input_offset = 0;
			try
			{
				input_offset = System.Convert.ToInt32(offsetOTA.Text);
			}
			catch
			{
				try
				{
					input_offset = System.Convert.ToInt32(offsetOTA.Text, 16);
				}
				catch
				{
				}
			}
			try
			{
				
				System.IO.FileInfo fiOTA = new System.IO.FileInfo(otaFileName.Text);

				if (fiOTA.Length + input_offset > flash_size)
				{
					input_offset = flash_size - fiOTA.Length;
					input_offset &= ~(long)0x0FFF;
					offsetOTA.Text = "0x" + input_offset.ToString("X");
				}
				else
				{
					Canvas.SetLeft(rectOTA, input_offset * rectFlash.Width / flash_size);
					rectOTA.Width = fiOTA.Length * rectFlash.Width / flash_size;
				}
			}
			catch
			{
			}
		}
	}
}
