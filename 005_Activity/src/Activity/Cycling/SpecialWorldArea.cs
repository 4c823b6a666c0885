using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Activity.Cycling
{
    /// <summary>
    /// An area in the world that will generate a set series of blocks.
	/// 
    /// The area will start with an INTRO block, followed by its UNIQUE blocks in order, and finish with an OUTRO block.
    /// </summary>
    [Serializable]
	public class SpecialWorldArea
	{
		#region FIELDS
		[SerializeField, UsedImplicitly, Tooltip("Only used to identify in-editor")]
		private string _name;
		
		[SerializeField]
		private List<AssetReference> _introBlocks;

		[SerializeField]
		private List<AssetReference> _uniqueBlocks = new();

		[SerializeField]
        private List <AssetReference> _outroBlocks;

        private Queue<AssetReference> _blockQueue;
        #endregion FIELDS
        
        /// <summary>
        /// Each call hands back one block. The first call returns a random intro block and fills
        /// the queue from the unique list, later calls drain that queue in order, and once it is
        /// empty every call returns a random outro block with isFinished set.
        /// </summary>
        public AssetReference GetNextBlock(out bool isFinished)
        {
	        isFinished = false;
	        
	        // Create the queue that will host all our blocks.
	        if (_blockQueue == null)
	        {
		        // Intro Block
		        _blockQueue = new Queue<AssetReference>(_uniqueBlocks);
		        // Random.Range with int bounds excludes the upper bound, so this picks from every
		        // entry. An empty intro list would throw here.
		        return _introBlocks[Random.Range(0, _introBlocks.Count)];
	        }
	        
	        // We had a queue, so we're looping through our unique blocks.
	        // We haven't progressed through our queue yet.
	        if (_blockQueue.Count > 0)
	        {
		        // The queue is never rebuilt, so after the outro the same instance keeps returning
		        // outro blocks.
		        return _blockQueue.Dequeue();
	        }
	        
	        // We've finished our queue, so we're on our last block. Return an outro block.
	        isFinished = true;
	        // isFinished is true only on this path. The caller uses it to drop the area after
	        // placing the outro.
	        return _outroBlocks[Random.Range(0, _outroBlocks.Count)];
        }
	}
}
