/*
 * Plain data holder for two temple timestamps and a flag, marked Obsolete. PuzzleUi reads its
 * timestamp from the type nested in UserSaveData instead.
 */
using System;

namespace Activity.Temple
{
    [Obsolete]
    public class TempleSaveData
    {
        public DateTime LastClueInstructionTimestamp;
        public DateTime LastPuzzleHowToSolveTimestamp;
        public bool ShouldClueInstructionsFreezeTime = true;
    }
}
