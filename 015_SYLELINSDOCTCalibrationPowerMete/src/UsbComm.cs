/*
 * Wraps a USB device library for the power meter. Connect opens the devices, keeps only those
 * whose description starts with InstrSummaryDesc, and stores the chosen one's ID in m_nDeviceID,
 * which Write and Read then address. With an empty address the single matching meter is used, or
 * the SelectPM dialog lets the user choose when several match; a non-empty address must equal a
 * meter's ID string. Connected is set by a successful Connect and cleared by Terminate. Read
 * signals failure by returning false with the buffer set to "ERROR", a value the derived
 * power-meter class checks.
 */
namespace SYLELIN.SDOCT.Calibration.PowerMeter
{
  using System;
  using System.Collections;
  using System.Globalization;
  using System.Text;

  using Newport.USBComm;
  using SYLELIN.SDOCT.Calibration.Common;

  public class UsbComm : IComm
  {
    private USB m_USB;
    /// <summary>
    /// Stays 0 until a Connect succeeds, and Write and Read use it without checking.
    /// </summary>
    private int m_nDeviceID;
    
    //Newport 1918-C PM
    private const string m_kstrVendorProductID = "VID_104D&PID_CEC7";

    private const string m_commTypeDescription = "USB Address";
    /// <summary>
    /// A device description must start with this prefix, compared ordinally and case-sensitively,
    /// to count as a power meter.
    /// </summary>
    private const string InstrSummaryDesc = "NEWPORT 1918";

    public UsbComm()
    {
      m_USB = new USB();
    }

    public string DeviceDescription
    {
      get
      {
        return (InstrSummaryDesc);
      }
    }

    private bool Connected = false;

    public bool Connect ()
    {
      // An empty address means use the only meter, or ask the user if several are attached.
      return (Connect(""));
    }

    public bool Connect (string port_Address)
    {
      try
      {
        if (m_USB != null)
        {
          // If OpenDevices fails, the method returns false without logging.
          if (m_USB.OpenDevices())
          {
            int listIndex;
            bool userToSelect;
            bool found;
            DevInfo o;
            int PMnumber = 0;
            ArrayList alDI = m_USB.GetDevInfoList();
            int numPMs = alDI.Count;
            found = IsPmIdAvailable(out listIndex, out userToSelect, numPMs, port_Address, alDI);

            if (!found)
            {
              return false;
            }

            // Set only when the address is empty; a matched address skips selection and uses
            // listIndex directly.
            if (userToSelect)
            {
              // select
              int count= 0;
              int index = 0;
              int num = numPMs;
              String[] items = new String[num];
              int[] itemd = new int[num];

              // index walks the whole device list while count tracks matches. For example, a list
              // of [other, meter ID 3, meter ID 5] gives items ["3","5"], itemd [1,2] and count 2.
              for (; (count < num) && (index < num); index++)
              {
                o = (DevInfo)alDI[index];
                String sDesc = o.Description;
                if (sDesc.IndexOf(InstrSummaryDesc, StringComparison.Ordinal) == 0)
                {
                  items[count] = o.ID.ToString(CultureInfo.InvariantCulture);
                  itemd[count++] = index;
                }
              }

              // count holds only matching meters, so the dialog opens only when more than one
              // meter is attached.
              if (count > 1)
              {
                using (SelectPM pmSelectDialog = new SelectPM(items, m_commTypeDescription))
                {
                  pmSelectDialog.ShowDialog();
                  // selectionIndex indexes the matching-meter arrays, and itemd maps it back to a
                  // position in the full list.
                  PMnumber = pmSelectDialog.selectionIndex;
                }
                listIndex = itemd[PMnumber];
              }
              else if (count == 0)
              {
                // didn't find
                Logger.Log.Error("searchNum == 0");
                return false;
              }
              else
              {
                // count == 1
                listIndex = itemd[0];
              }
            }
            
            // the the device we decided to open.
            o = (DevInfo)alDI[listIndex];
            // Each successful Connect replaces the stored ID; an earlier connection is not
            // checked.
            m_nDeviceID = o.ID;
            Connected = true;
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Log.Error("Exception while attempting USB connection.", ex);
      }
      return false;
    }

    /// <summary>
    /// If PM ID is available in connected devices, returns the
    /// index of the PM in the list.
    /// </summary>
    /// <param name="listIndex">index of the pm in list.</param>
    /// <param name="UserToSelect">true if user intervention required.</param>
    /// <param name="numPowerMeters">number of connected devices.</param>
    /// <param name="idAddress">PM ID</param>
    /// <param name="alDevInfoList">ArrayList of connected devices.</param>
    /// <returns>true if the PM was found or the user has to select one.</returns>
    private bool IsPmIdAvailable(out int listIndex, out bool userToSelect, int numPowerMeters, String idAddress, ArrayList alDevInfoList)
    {
      listIndex = 0;
      userToSelect = false;
      if (numPowerMeters == 0)
      {
        return (false);
      }

      // Defers to the selection code even when no listed device is a meter; Connect then fails at
      // count == 0.
      if (idAddress == "")
      {
        userToSelect = true;
        return (true);
      }

      int countPM = 0;
      int loopMax = 0;
      String strDevInfoID;
      String[] items = new String[numPowerMeters];
      int[] itemd = new int[numPowerMeters];

      // Returns at the first meter whose ID string equals idAddress exactly, so "7" matches ID 7
      // but "07" does not.
      for (; (countPM < numPowerMeters) && (loopMax < numPowerMeters); loopMax++)
      {
        // its is DevInfo
        DevInfo o = (DevInfo)alDevInfoList[loopMax];
        // it is is a device ID

        // need to identify usb devices, if a PM
        String sDesc = o.Description;
        if (sDesc.IndexOf(InstrSummaryDesc, StringComparison.Ordinal) == 0)
        {
          items[countPM] = strDevInfoID = o.ID.ToString(CultureInfo.InvariantCulture);

          if (strDevInfoID == idAddress)
          {
            userToSelect = false;
            listIndex = loopMax;
            return (true);
          }

          // else
          itemd[countPM++] = loopMax;
        }
      }
      // An address that matches no meter fails Connect, and the selection dialog is not offered.
      return (false);
    }

    public bool Terminate()
    {
      try
      {
        if (m_USB != null)
        {
          // Closes the library's devices but keeps m_USB, so Connect can reopen them.
          m_USB.CloseDevices();
          Connected = false;
          return (true);
        }
      }
      catch (Exception ex)
      {
        Logger.Log.Warn("Exception while attempting USB disconnect.", ex);
      }
      return (false);
    }

    public bool IsConnected
    {
      get { return (Connected); }
    }

    public string GetPortId
    {
      get
      {
        return (m_nDeviceID.ToString(CultureInfo.InvariantCulture));
      }
    }

    public bool Write(string cmd)
    {
      int nRet = -2;
      try
      {
        if (m_USB != null)
        {
          // The library returns 0 for success; any other code or an exception gives false, with
          // nothing logged.
          nRet = m_USB.Write(m_nDeviceID, cmd);
          if (nRet == 0)
          {
            return (true);
          }
        }
      }
      catch (Exception)
      {
      }
      return (false);
    }

    public bool Read(out string buffer)
    {
      StringBuilder sb = new StringBuilder(64);
      int nRet = -2;
      // Set first so that callers see "ERROR" on every failure path, including a null m_USB, where
      // nRet stays -2.
      buffer = "ERROR";
      
      try
      {
        if (m_USB != null)
        {
          nRet = m_USB.Read(m_nDeviceID, sb);
        }

        if (nRet == 0)
        {
          buffer = sb.ToString();
          return (true);
        }
      }
      catch (Exception ex)
      {
        Logger.Log.Warn("Exception while attempting USB Read.", ex);
      }
      return (false);
    }
  }
}
