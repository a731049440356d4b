/*
 * Stores a transform tree as data and rebuilds it under an empty root. ReadInternal applies each
 * node's local position, rotation and scale. A node with a prefab stops there. Any other node
 * takes its stored name and gets one child per entry, either a new empty GameObject or an instance
 * of that child's prefab, and each child is filled in recursively.
 */
using UnityEngine;



[CreateAssetMenu(fileName = "NewTurboPrefaberItem", menuName = "Configs/TurboPrefaber item")]
public class TurboPrefaberItem : ScriptableObject 
{
    [System.Serializable]
    public class ChildInfo
    {
        /// <summary>
        /// When set, the node is built by instantiating this object, and its children array is not
        /// visited.
        /// </summary>
        public Object prefab;
        public string nonPrefabName;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        public ChildInfo[] children;
    }

    public ChildInfo root;

    /// <summary>
    /// Обходит трансформ, инстанциируя префабы и добавляя к ним пустые контейнеры
    /// </summary>
    public void Read(Transform rootTransform)
    {
        // A root that already has children is left as is, so a second call to Read does not add
        // another copy.
        if (rootTransform.childCount > 0)
        {
            return;
        }

        ReadInternal(rootTransform, root);
    }

    private void ReadInternal(Transform tr, ChildInfo ci)
    {
        //ставим трансформ
        tr.localPosition = ci.position;
        tr.localRotation = ci.rotation;
        tr.localScale = ci.scale;

        //если обычный префаб, то стопим
        if (ci.prefab)
        {
            return;
        }

        tr.gameObject.name = ci.nonPrefabName;
        //если в трансфора есть дети, то заполняем
        for (int i = 0; i < ci.children.Length; i++)
        {
            Transform newChild = null;

            if (!ci.children[i].prefab)
            {
                newChild = new GameObject().transform;
                newChild.SetParent(tr);
            }
            else
            {
                // Instantiate returns the same type as the object passed, so this cast needs the
                // stored prefab reference to be a Transform.
                newChild = (Transform)Instantiate(ci.children[i].prefab, tr);
            }
            ReadInternal(newChild, ci.children[i]);
        }
    }
}
