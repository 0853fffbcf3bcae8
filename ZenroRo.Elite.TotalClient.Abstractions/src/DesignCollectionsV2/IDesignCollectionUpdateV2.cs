/*
 * Write-only setters through which a create or update action sets a design collection's fields.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;

public interface IDesignCollectionUpdateV2
{
    string DesignCollectionName { set; }
    string DesignCollectionCode { set; }
    string DesignCollectionNotes { set; }
    bool DesignCollectionReadonly { set; }
    string DesignCollectionBasedOnCollectionUUID { set; }
}
