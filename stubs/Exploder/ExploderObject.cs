// Stand-in for the Exploder asset's ExploderObject: nothing is fractured; the target just
// disappears, as its mesh would once broken apart.
using UnityEngine;

namespace Exploder
{
    public class ExploderObject : MonoBehaviour
    {
        public void ExplodeObject(GameObject obj)
        {
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
    }
}
