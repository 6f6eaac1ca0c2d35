/*
 * Asset entry keyed by an enum id: Name and Info fetch display text from DetailUtils by that id,
 * while SetTerm builds the I2Term fields from key instead.
 */
using System;
using UnityEngine;

public class LPAssetEnum : LPAsset
{
    public Enum id;
    public I2Term name;
    public I2Term info;

    public string Name()
    {
        // Prop ids are first passed through PropManager.GetTranslatePropId, so their text is
        // looked up under the translated id, not their own.
        if (id is EPropId propId)
            return DetailUtils.Name(PropManager.GetTranslatePropId(propId));

        return DetailUtils.Name(id);
    }

    public string Info()
    {
        if (id is EPropId propId)
            return DetailUtils.Info(PropManager.GetTranslatePropId(propId));

        return DetailUtils.Info(id);
    }

    public override void SetTerm()
    {
        name = new I2Term(DetailUtils.NameTerm(key));
        info = new I2Term(DetailUtils.InfoTerm(key));
    }
}
