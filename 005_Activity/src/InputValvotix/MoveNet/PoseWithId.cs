/*
 * Pairs a PoseData with a numeric id; the parameterless constructor gives an empty PoseData with
 * id 0.
 */
namespace InputValvotix.MoveNet
{
    public class PoseWithId
    {
        public PoseWithId()
        {
            Data = new PoseData();
            Id = 0;
        }

        public PoseWithId(PoseData poseData, ulong id)
        {
            this.Data = poseData;
            Id = id;
        }
        
        public PoseData Data { get; private set; }
        public ulong Id { get; private set; }
    }
}
