/*
 * Reads and writes the DICOM Gateway settings as typed properties: the local AE and ports, an AE,
 * IP and port for each remote service, flags tying three services to the storage settings,
 * timeouts and query limits, and the Gateway endpoint. The whole set can also be exchanged as XML
 * text.
 */
using System.Net;

namespace Sylelin.Networking.DicomConfiguration.Core
{
   /// <summary>
   /// Typed view of the Gateway configuration (local NIM AE, remote DICOM services, timeouts and
   /// the Gateway endpoint), as exchanged by ConfiguratorClientCommunicator.
   /// </summary>
   public interface IConfigurableData
   {
      string LocalNimAE { get; set; }
      int LocalNimPort { get; set; }
      int ServerPort { get; set; }

      string MwlAE { get; set; }
      string MwlIP { get; set; }
      int MwlPort { get; set; }

      string StorageAE { get; set; }
      string StorageIP { get; set; }
      int StoragePort { get; set; }

      string StorageCommitmentAE { get; set; }
      string StorageCommitmentIP { get; set; }
      int StorageCommitmentPort { get; set; }

      string QueryAE { get; set; }
      string QueryIP { get; set; }
      int QueryPort { get; set; }

      string RetrieveAE { get; set; }
      string RetrieveIP { get; set; }
      int RetrievePort { get; set; }

      bool StorageCommitSameAsStorage { get; set; }
      bool QuerySameAsStorage { get; set; }
      bool RetrieveSameAsStorage { get; set; }

      int DimseRspTimeout { get; set; }
      int MaxAssocIdleTime { get; set; }
      int NetworkTimeout { get; set; }
      int MaxQueryResp { get; set; }
      bool DisableExtendedNegotiation { get; set; }

      /// <summary>
      /// The Gateway address and port travel together as one IPEndPoint, while the client port and
      /// local IP are kept apart as plain values.
      /// </summary>
      IPEndPoint Gateway { get; set; }
      int GatewayClientPort { get; set; }
      string GatewayLocalIP { get; set; }

      string GetDataAsXmlString();
      void SetDataAsXmlContent(string xmlContent);
   }
}
