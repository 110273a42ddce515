/*
 * Gathers data for printing objects and asset labels: asset code data per node, entrusted,
 * responsible and sub-node ids, object and user rows as name-to-value dictionaries, XML trees of
 * nodes and of users not in the database, and saving labels. Two async members count or check
 * generated asset labels.
 */
using Mimerex.API.AM.Model.Print;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace Mimerex.API.AM.Repository.Interfaces;

internal interface IObjectPrintRepository
{
    /// <summary>
    /// barcodeSourcePropertyKindId is nullable, so a call can name no property kind for the barcode
    /// source.
    /// </summary>
    IEnumerable<AssetCodeData> GetAssetCodeData(IEnumerable<int> nodeIds, int? barcodeSourcePropertyKindId);
    (bool ReceiverEntrusted, bool ReceiverResponsible, bool OriginatorEntrusted, bool OriginatorResponsible) GetAssetsRelationships(int originatorId, int receiverId, string objectIds);
    IEnumerable<int> GetEntrustedIds(int nodeId);
    /// <summary>
    /// Returns each object as a dictionary from column name to value; propertyPrefix is passed
    /// through with the id list.
    /// </summary>
    IList<IDictionary<string, object>> GetObjectRows(IEnumerable<int> idList, string propertyPrefix);
    IEnumerable<int> GetReponsibleIds(int nodeId);
    IEnumerable<int> GetSubNodeIds(IEnumerable<int> idList);
    IDictionary<string, object> GetUserRow(int objectId, string propertyPrefix);
    /// <summary>
    /// Node ids come as one string here, unlike the enumerables taken elsewhere, with flags, rights
    /// switches and the person id passed alongside.
    /// </summary>
    XmlDocument GetXmlNodeTreeData(string nodeIds, int flags, string rootNode, bool usingRights, bool isAmAdmin, bool haveAnyAmRole, int personId);
    XmlDocument GetXmlNonDbUserData(string name, string personalNumber, string location);
    /// <summary>
    /// overwriteLabels chooses whether labels already present are replaced when saving.
    /// </summary>
    void SaveLabels(IEnumerable<AssetLabelModel> labels, bool overwriteLabels, int personId);
    Task<bool> CustomAssetLabelExists(System.Threading.CancellationToken cancellationToken);
    Task<int> GetNumberOfObjectsWithAssetLabelGenerated(System.Threading.CancellationToken cancellationToken);
}
