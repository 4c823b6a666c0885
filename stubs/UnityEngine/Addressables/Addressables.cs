// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.*),
// written from the callers in this repository. The content catalog is plain: a load of a ScriptableObject type by
// key reads <dataPath>/Resources/Addressables/<key>.json into a new instance (through Resources' asset reader) and
// finishes at once as Succeeded; any other load or instantiation finishes at once as Failed with an InvalidKeyException, and the handles
// report that as the package does.
using System;
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }

    internal sealed class AddressableOperation<T>
    {
        internal AsyncOperationStatus Status;
        internal T Result;
        internal Exception Error;
        internal bool Released;
        internal Action<AsyncOperationHandle<T>> Completed;
    }

    /// <summary>The handle of a load: its status, its result, and a callback when it is done. Coroutines may yield it.</summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly AddressableOperation<TObject> _op;

        internal AsyncOperationHandle(AddressableOperation<TObject> op) { _op = op; }

        public bool IsValid() => _op != null && !_op.Released;

        private AddressableOperation<TObject> Op =>
            IsValid() ? _op : throw new Exception("Attempting to use an invalid operation handle");

        public AsyncOperationStatus Status => Op.Status;
        public TObject Result => Op.Result;
        private bool IsDone => Op.Status != AsyncOperationStatus.None;

        /// <summary>Runs at once when the operation is already done.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (IsDone) value?.Invoke(this);
                else Op.Completed += value;
            }
            remove
            {
                if (IsValid()) _op.Completed -= value;
            }
        }

        public TObject WaitForCompletion() => Result;

        internal void Release()
        {
            if (_op != null) _op.Released = true;
        }

        internal static AsyncOperationHandle<TObject> Succeed(TObject result) =>
            new AsyncOperationHandle<TObject>(new AddressableOperation<TObject> { Status = AsyncOperationStatus.Succeeded, Result = result });

        internal static AsyncOperationHandle<TObject> Fail(Exception error)
        {
            var op = new AddressableOperation<TObject> { Status = AsyncOperationStatus.Failed, Error = error };
            Debug.LogException(error);
            return new AsyncOperationHandle<TObject>(op);
        }

        object IEnumerator.Current => Result;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base($"No Location found for Key={key}, Type={type}: not in the content catalog here.")
        {
            Key = key;
            Type = type;
        }

        public object Key { get; }
        public Type Type { get; }
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var asset = typeof(ScriptableObject).IsAssignableFrom(typeof(TObject)) ? Resources.ReadAsset("Addressables/" + key, typeof(TObject)) : null;
            return asset == null
                ? AsyncOperationHandle<TObject>.Fail(new InvalidKeyException(key, typeof(TObject)))
                : AsyncOperationHandle<TObject>.Succeed((TObject)(object)asset);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false) =>
            AsyncOperationHandle<GameObject>.Fail(new InvalidKeyException(key, typeof(GameObject)));

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => handle.Release();

        /// <summary>Only instances made by Addressables are released (and destroyed); none is made here, so this is false.</summary>
        public static bool ReleaseInstance(GameObject instance) => false;
    }

    [Serializable]
    public class AssetReference
    {
        public AssetReference() { }

        public AssetReference(string guid) { AssetGUID = guid; }

        public string AssetGUID { get; } = string.Empty;
        public object RuntimeKey => AssetGUID;

        public AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false) =>
            Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);

        public override string ToString() => "[" + AssetGUID + "]";
    }
}
