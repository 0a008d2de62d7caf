/*
 * Keeps several photon arrays side by side, each with its own read index held at the same position
 * in a parallel list. Init appends the slots, with null arrays and zero indices. ResetIndex sets
 * every index back to zero, Index adds up all read positions, and Count adds up the lengths of all
 * arrays.
 */
using System;
using System.Collections.Generic;

namespace Burst_Analyzer.DataFileHandling
{
    public class PhotonArr : IPhotonArr
    {

        /// <summary>
        /// List of the photon arrays
        /// </summary>
        private List<Photon[]> photonArrList;

        /// <summary>
        /// List of the current index of each photon arrays
        /// </summary>
        private List<int> indexList;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="arraysCount">The arrays count.</param>
        public PhotonArr(int arraysCount)
        {
            // Both lists start empty, and slots are added only by IPhotonArr.Init.
            photonArrList = new List<Photon[]>();
            indexList = new List<int>();
        }

        /// <summary>
        /// Inits the specified arrays count.
        /// </summary>
        /// <param name="arraysCount">The arrays count.</param>
        void IPhotonArr.Init(int arraysCount)
        {
            // Each call appends more slots, so calling Init twice with 2 gives four slots.
            for (int i = 0; i < arraysCount; i++)
            {
                photonArrList.Add(null);
                indexList.Add(0);
            }
        }

        /// <summary>
        /// Gets the next photon from one of the photon arrays with increasing the index for the array.
        /// </summary>
        /// <returns>
        /// A photon with the smallest macrotime in all photon arrays. Index for this array will be increased.
        /// </returns>
        public Photon? NextPhoton()
        {
            return null;
        }

        /// <summary>
        /// Resets the index.
        /// </summary>
        public void ResetIndex()
        {
            // Only the read positions are reset, and the arrays in the slots are left as they are.
            for (int i = 0; i < indexList.Count; i++)
            {
                indexList[i] = 0;
            }
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        public int Index
        {
            get
            {
                // Index is the total number of photons read across all arrays. For example,
                // indices 3 and 5 give 8.
                int index = 0;
                for (int i = 0; i < indexList.Count; i++)
                {
                    index += indexList[i];
                }
                return index;
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        public int Count
        {
            get
            {
                // Count reads Length from every slot, so each slot must already hold an array, not
                // the null placed by Init.
                int count = 0;
                for (int i = 0; i < photonArrList.Count; i++)
                {
                    count += photonArrList[i].Length;
                }
                return count;
            }
        }

        /// <summary>
        /// Gets the arrays count.
        /// </summary>
        public int ArraysCount { get { return photonArrList.Count; } }
    }
}
