/*
 * Presents a settings repository, which stores every value as text, as typed DICOM settings:
 * strings are trimmed on the way in, and integers are parsed on read and formatted on write.
 * Storage AE, IP and port setters copy their value into the storage-commitment, query and retrieve
 * settings whose matching "same as storage" flag is set. While a flag is set, the public setters
 * for that group refuse direct writes. The whole configuration moves in or out as one XML string
 * through the repository.
 */
using Sylelin.Networking.Gateway;
using System;
using System.Net;

namespace Sylelin.Networking.DicomConfiguration.Core
{
   public class ConfigurableData : IConfigurableData
   {
      /// <summary>
      /// Single backing store for every property. No value is cached here, so each read reflects
      /// the repository's current content, including after SetDataAsXmlContent replaces it.
      /// </summary>
      GatewayRepository _gatewayRep;
      #region Constructors

      /// <summary>
      /// Starts from the repository's built-in resource template rather than from an empty
      /// configuration.
      /// </summary>
      public ConfigurableData()
      {
         _gatewayRep = GatewayRepository.CreateFromResourceTemplate();
      }

      /// <summary>
      /// Wraps the given repository by reference, so changes made here are visible to any other
      /// holder of the same repository object.
      /// </summary>
      public ConfigurableData(GatewayRepository gr)
      {
         _gatewayRep = gr;
      }

      /// <summary>
      /// Builds the repository from configuration XML, such as the text returned by
      /// GetDataAsXmlString.
      /// </summary>
      public ConfigurableData(string xml)
      {
         _gatewayRep = new GatewayRepository(xml);
      }
      #endregion

      #region IConfigurableData Members

      public string LocalNimAE
      {
         get { return _gatewayRep.LocalNimAE; }
         // Trim runs on the incoming value, so a null value throws NullReferenceException before
         // anything is stored.
         set { _gatewayRep.LocalNimAE = value.Trim(); }
      }

      public int LocalNimPort
      {
         // The stored text must parse as an integer. Otherwise int.Parse throws FormatException,
         // for example when the XML holds an empty port.
         get { return int.Parse(_gatewayRep.LocalNimPort); }
         set { _gatewayRep.LocalNimPort = value.ToString(); }
      }

      public int ServerPort
      {
         get { return int.Parse(_gatewayRep.ServerPort); }
         set { _gatewayRep.ServerPort = value.ToString(); }
      }

      public string MwlAE
      {
         get { return _gatewayRep.MwlAE; }
         set { _gatewayRep.MwlAE = value.Trim(); }
      }

      public string MwlIP
      {
         get { return _gatewayRep.MwlIP; }
         set { _gatewayRep.MwlIP = value.Trim(); }
      }

      public int MwlPort
      {
         get { return int.Parse(_gatewayRep.MwlPort); }
         set { _gatewayRep.MwlPort = value.ToString(); }
      }

      // When Storage values are changed we need to propagate the changes
      // to those that are dependent, if copy I/P AET is set to True.
      public string StorageAE
      {
         get { return _gatewayRep.StorageAE; }
         set
         {
            // Trimming happens once, so the stored storage AE and every copied dependent AE hold
            // the identical string.
            var strVal = value.Trim();
            _gatewayRep.StorageAE = strVal;
            // Copying runs after the storage value is written. Setting a "same as storage" flag
            // later does not copy the current storage values; only subsequent storage writes do.
            AdjustDependentSettingsAE(strVal);
         }
      }

      public string StorageIP
      {
         get { return _gatewayRep.StorageIP; }
         set
         {
            var strVal = value.Trim();
            _gatewayRep.StorageIP = strVal;
            AdjustDependentSettingsAddress(strVal);
         }
      }

      public int StoragePort
      {
         get { return int.Parse(_gatewayRep.StoragePort); }
         set
         {
            // Ports are propagated as text. For example, StoragePort = 104 stores "104", and with
            // QuerySameAsStorage true QueryPort then also reads back 104.
            var strVal = value.ToString();
            _gatewayRep.StoragePort = strVal;
            AdjustDependentSettingsPort(strVal);
         }
      }

      public string StorageCommitmentAE
      {
         get { return _gatewayRep.StorageCommitmentAE; }
         set
         {
            // A caller that wants its own storage-commitment values must clear
            // StorageCommitSameAsStorage first; otherwise this setter throws
            // InvalidOperationException.
            if (StorageCommitSameAsStorage)
            {
               throw new InvalidOperationException("The value is controlled by the Storage settings.");
            }
            _gatewayRep.StorageCommitmentAE = value.Trim();
         }
      }

      public string StorageCommitmentIP
      {
         get { return _gatewayRep.StorageCommitmentIP; }
         set
         {
            if (StorageCommitSameAsStorage)
            {
               throw new InvalidOperationException("The value is controlled by the Storage settings.");
            }
            _gatewayRep.StorageCommitmentIP = value.Trim();
         }
      }

      public int StorageCommitmentPort
      {
         get { return int.Parse(_gatewayRep.StorageCommitmentPort); }
         set
         {
            if (StorageCommitSameAsStorage)
            {
               throw new InvalidOperationException("The value is controlled by the Storage settings.");
            }
            _gatewayRep.StorageCommitmentPort = value.ToString();
         }
      }

      public string QueryAE
      {
         get
         {
            return _gatewayRep.QueryAE;
         }
         set
         {
            if (QuerySameAsStorage)
            {
               throw new InvalidOperationException("The value is controlled by the Storage settings.");
            }
            _gatewayRep.QueryAE = value.Trim();
         }
      }

      public string QueryIP
      {
         get
         {
            return _gatewayRep.QueryIP;
         }
         set
         {
            if (QuerySameAsStorage)
            {
               throw new InvalidOperationException("The value is controlled by the Storage settings.");
            }
            _gatewayRep.QueryIP = value.Trim();
         }
      }

      public int QueryPort
      {
         get
         {
            return int.Parse(_gatewayRep.QueryPort);
         }
         set
         {
            if (QuerySameAsStorage)
            {
               throw new InvalidOperationException("The value is controlled by the Storage settings.");
            }
            _gatewayRep.QueryPort = value.ToString();
         }
      }

      public string RetrieveAE
      {
         get
         {
            return _gatewayRep.RetrieveAE;
         }
         set
         {
            if (RetrieveSameAsStorage)
            {
               throw new InvalidOperationException("The value is controlled by the Storage settings.");
            }
            _gatewayRep.RetrieveAE = value.Trim();
         }
      }

      public string RetrieveIP
      {
         get
         {
            return _gatewayRep.RetrieveIP;
         }
         set
         {
            if (RetrieveSameAsStorage)
            {
               throw new InvalidOperationException("The value is controlled by the Storage settings.");
            }
            _gatewayRep.RetrieveIP = value.Trim();
         }
      }

      public int RetrievePort
      {
         get
         {
            return int.Parse(_gatewayRep.RetrievePort);
         }
         set
         {
            if (RetrieveSameAsStorage)
            {
               throw new InvalidOperationException("The value is controlled by the Storage settings.");
            }
            _gatewayRep.RetrievePort = value.ToString();
         }
      }

      /// <summary>
      /// The three flags control both the copying in the storage setters and the guards in the
      /// dependent setters. Changing a flag does not change any stored address, AE or port.
      /// </summary>
      public bool StorageCommitSameAsStorage
      {
         get
         {
            return _gatewayRep.StorageCommitSameAsStorage;
         }
         set
         {
            _gatewayRep.StorageCommitSameAsStorage = value;
         }
      }

      public bool QuerySameAsStorage
      {
         get
         {
            return _gatewayRep.QuerySameAsStorage;
         }
         set
         {
            _gatewayRep.QuerySameAsStorage = value;
         }
      }

      public bool RetrieveSameAsStorage
      {
         get
         {
            return _gatewayRep.RetrieveSameAsStorage;
         }
         set
         {
            _gatewayRep.RetrieveSameAsStorage = value;
         }
      }

      // extended data
      public int DimseRspTimeout
      {
         get { return int.Parse(_gatewayRep.DimseRspTimeout); }
         set { _gatewayRep.DimseRspTimeout = value.ToString(); }
      }

      public int MaxAssocIdleTime
      {
         get { return int.Parse(_gatewayRep.MaxAssocIdleTime); }
         set { _gatewayRep.MaxAssocIdleTime = value.ToString(); }
      }

      public int NetworkTimeout
      {
         get { return int.Parse(_gatewayRep.NetworkTimeout); }
         set { _gatewayRep.NetworkTimeout = value.ToString(); }
      }

      public int MaxQueryResp
      {
         get { return int.Parse(_gatewayRep.MaxQueryResp); }
         set { _gatewayRep.MaxQueryResp = value.ToString(); }
      }

      public bool DisableExtendedNegotiation
      {
         get { return _gatewayRep.DisableExtendedNegotiation; }
         set { _gatewayRep.DisableExtendedNegotiation = value; }
      }

      // gateway's data
      public IPEndPoint Gateway
      {
         get
         {
            // Built fresh on every read, so IPAddress.Parse throws FormatException when
            // GatewayLocalIP is not a valid address text.
            return new IPEndPoint(IPAddress.Parse(GatewayLocalIP), GatewayClientPort);
         }
         set
         {
            // A null endpoint is ignored and leaves both the gateway IP and the port unchanged.
            if (value != null )
            {
               GatewayLocalIP = value.Address.ToString();
               GatewayClientPort = value.Port;               
            }
         }
      }

      public int GatewayClientPort
      {
         get { return int.Parse(_gatewayRep.GatewayClientPort); }
         set { _gatewayRep.GatewayClientPort = value.ToString(); }
      }

      public string GatewayLocalIP
      {
         get { return _gatewayRep.GatewayLocalIP; }
         set { _gatewayRep.GatewayLocalIP = value.Trim(); }
      }

      public string GetDataAsXmlString()
      {
         // Returns the repository's XML text, which is the form sent to the Gateway and accepted
         // back by the string constructor.
         return _gatewayRep.XmlContent;
      }

      public void SetDataAsXmlContent(string xmlContent)
      {
         // Replacing the XML replaces every setting at once, including the three "same as storage"
         // flags, and no propagation runs.
         _gatewayRep.XmlContent = xmlContent;
      }
      #endregion

      /// <summary>
      /// Writes directly to the repository instead of through the public setters. Those setters
      /// would throw for exactly the groups whose flag is set here.
      /// </summary>
      private void AdjustDependentSettingsAE(string value)
      {
         if (StorageCommitSameAsStorage)
         {
            _gatewayRep.StorageCommitmentAE = value;
         }
         if (QuerySameAsStorage)
         {
            _gatewayRep.QueryAE = value;
         }
         if (RetrieveSameAsStorage)
         {
            _gatewayRep.RetrieveAE = value;
         }
      }

      /// <summary>
      /// Same flag checks as the AE version, so each dependent IP follows the storage IP only while
      /// its own flag is set.
      /// </summary>
      private void AdjustDependentSettingsAddress(string value)
      {
         if (StorageCommitSameAsStorage)
         {
            _gatewayRep.StorageCommitmentIP = value;
         }
         if (QuerySameAsStorage)
         {
            _gatewayRep.QueryIP = value;
         }
         if (RetrieveSameAsStorage)
         {
            _gatewayRep.RetrieveIP = value;
         }
      }

      /// <summary>
      /// Receives the already-formatted port text, so each dependent port stores the same string as
      /// StoragePort.
      /// </summary>
      private void AdjustDependentSettingsPort(string value)
      {
         if (StorageCommitSameAsStorage)
         {
            _gatewayRep.StorageCommitmentPort = value;
         }
         if (QuerySameAsStorage)
         {
            _gatewayRep.QueryPort= value;
         }
         if (RetrieveSameAsStorage)
         {
            _gatewayRep.RetrievePort = value;
         }
      }
   }
}
