/*
 * Component holding an inspector-assigned array of Unity objects in a scene.
 */
using UnityEngine;

namespace ALVELIA
{
    public class SceneAssetList : MonoBehaviour
    {
        public Object[] assetList;
    }
}
