/*
 * Merges the meshes of a serialized list of MeshFilters into one mesh on this object, hides the
 * sources, and calls Serialize on the attached SerializeMesh. ClearCombinedMesh reverses this by
 * emptying this object's mesh and materials and reactivating the sources. Only the first source's
 * material and submesh 0 of each source are used, so CheckForUnexpected warns when sources differ
 * in material or have several submeshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneVan.utils;
using UnityEngine;

namespace General.UnityUtilities
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(SerializeMesh))]
    public class MeshCombiner : MonoBehaviour
    {
        [SerializeField]
        private MeshFilter[] _combinedMeshes;

        public void CombineMeshes()
        {
            // This is checked first because both the warning pass and the material lookup read
            // element 0.
            if (_combinedMeshes.Length == 0)
            {
                throw new Exception("List of meshes to combine is empty!");
            }

            CheckForUnexpected(_combinedMeshes);

            //record so we can restore later
            Quaternion originalMyRot = transform.rotation;
            Vector3 originalMyPos = transform.position;

            //zero out so we get nice local coords
            transform.rotation = Quaternion.identity;
            // Each source's localToWorldMatrix is read while this object sits unrotated at the
            // origin. For sources parented under it, the combined vertices therefore land in its
            // local space and line up again once its pose is restored.
            transform.position = Vector3.zero;

            //do the combine
            Mesh newMesh = new Mesh();
            List<CombineInstance> combineInstances = new List<CombineInstance>();
            Material mat = _combinedMeshes[0].GetComponent<MeshRenderer>().sharedMaterial;

            //HACK: This doesn't support meshes with multiple submeshes. Doing so as well would require a pretty significant amount of tooling
            foreach (MeshFilter filter in _combinedMeshes.Where(m => m.sharedMesh != null))
            {
                combineInstances.Add(new CombineInstance
                {
                    subMeshIndex = 0,
                    mesh = filter.sharedMesh,
                    transform = filter.transform.localToWorldMatrix
                });

                // Filters with no mesh are skipped and stay active. Each used source is
                // deactivated so it is not drawn next to the combined copy.
                filter.gameObject.SetActive(false);
            }
            // With the default arguments, every instance is merged into one submesh after being
            // transformed by its matrix.
            newMesh.CombineMeshes(combineInstances.ToArray());

            //apply combined mesh to our mesh
            GetComponent<MeshFilter>().sharedMesh = newMesh;
            GetComponent<MeshRenderer>().sharedMaterial = mat;

            //serialize for later
            GetComponent<SerializeMesh>().Serialize();

            //restore transform
            transform.rotation = originalMyRot;
            transform.position = originalMyPos;
        }

        public void ClearCombinedMesh()
        {
            GetComponent<MeshFilter>().sharedMesh = null;
            GetComponent<MeshRenderer>().sharedMaterials = Array.Empty<Material>();

            foreach (MeshFilter meshFilter in _combinedMeshes)
            {
                meshFilter.gameObject.SetActive(true);
            }
        }

        private void CheckForUnexpected(MeshFilter[] filters)
        {
            Material targetMat = filters[0].GetComponent<MeshRenderer>().sharedMaterial;

            // The comparison is by reference, so two separate but identical materials still
            // trigger the warning.
            if (filters.Any(m => m.GetComponent<MeshRenderer>().sharedMaterial != targetMat))
            {
                Debug.LogWarning("Not all meshes have the same material. This may produce unexpected results!");
            }

            foreach (MeshFilter filter in filters.Where(m => m.sharedMesh != null && m.sharedMesh.subMeshCount > 1))
            {
                Debug.LogWarningFormat("{0} has more than 1 submesh. This may produce unexpected results!", filter.name);
            }
        }
    }
}
