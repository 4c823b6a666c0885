using UnityEngine;

namespace FenneVan.utils
{
    /// <summary>
    /// Serialize the shared mesh in edit mode, then switching to Mesh asset in play mode saves after play ends.
    /// This allows saving of generated primitives like Proctri and access meshes from other scripts.
    /// <seealso cref="SerializeMesh"/>
    /// </summary>
    [ExecuteInEditMode, RequireComponent(typeof(MeshFilter))]
    public class SerializeMesh: MonoBehaviour
    {
        /// <summary>
        /// Mesh data is stored on the component so a generated mesh is saved with the scene.
        /// </summary>
        [HideInInspector, SerializeField] Vector2[] uv;
        [HideInInspector, SerializeField] Vector3[] verticies;
        [HideInInspector, SerializeField] int[] triangles;

        [HideInInspector, SerializeField] bool serialized = false;
        
        // Deserialize in play mode when scene loads.
        void Awake()
        {
            // Rebuilds from stored data instead of relying on the shared mesh reference surviving
            // the load.
            if( serialized )
                GetComponent<MeshFilter>().sharedMesh = Rebuild();
        }

        // Make sure the "generator" script has already made it's mesh
        // Not certain this is necessary, tho.
        void Start()
        {
            if( serialized )
                return;
            
            // Done in Start rather than Awake so other scripts have had their Awake, where a mesh
            // may be generated.
            Serialize();
        }

        /// <summary>
        /// Serialize current sharedMesh into verticies, triangles, uv.
        /// </summary>
        public void Serialize()
        {
            MeshFilter mf = GetComponent<MeshFilter>();

            // With no filter or mesh, nothing is stored and serialized stays false.
            if( mf == null )
                return;

            Mesh m = mf.sharedMesh;

            if( m == null )
                return;

            uv = m.uv;
            verticies = m.vertices;
            triangles = m.triangles;
            
            serialized = true;
        }

        /// <summary>
        /// Deserialize this object into something useful.
        /// </summary>
        /// <returns>The rebuild.</returns>
        public Mesh Rebuild()
        {
            Mesh m = new Mesh
            {
                vertices = verticies,
                triangles = triangles,
                uv = uv
            };
            // Normals and bounds are not stored, so they are worked out again from the vertices.
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
