/*
 * String-id variant of the enum entry: Name and Info look text up by id, while SetTerm builds its
 * terms from key, not id.
 */
using UnityEngine;

public class LPAssetExt : LPAsset
{
    public string id;
    public I2Term name;
    public I2Term info;

    public string Name()
    {
        return DetailUtils.Name(id);
    }

    public string Info()
    {
        return DetailUtils.Info(id);
    }

    public override void SetTerm()
    {
        name = new I2Term(DetailUtils.NameTerm(key));
        info = new I2Term(DetailUtils.InfoTerm(key));
    }
}
