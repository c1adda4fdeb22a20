/*
 * Base hook: GetMaterial returns null, and SetTexture writes into that material's _MainTex.
 */
using UnityEngine;

public class SetTextureScript : MonoBehaviour
{
    public virtual Material GetMaterial(int index)
    {
        return null;
    }
    public virtual void SetTexture(Texture2D texture, int index)
    {
        var mat = GetMaterial(index);
        mat.SetTexture("_MainTex", texture);
    }
}
