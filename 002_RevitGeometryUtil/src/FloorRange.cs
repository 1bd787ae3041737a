/*
 * Holds a floor ID together with a lower and an upper value, and a lock flag for each of them. The
 * ID and both values are fixed once the object is built. Only the two lock flags can change
 * afterwards, through SetLockLow and SetLockUp.
 */
namespace RevitGeometryUtil
{
    public class FloorRange
    {
        private double low;
        private double up;
        private bool isLockLow;
        private bool isLockUp;
        private int floorID;

        /// <summary>
        /// Both lock flags default to true, and nothing checks that dLow is not above dUp.
        /// </summary>
        public FloorRange(int nFloorID
            , double dLow, double dUp,
            bool bLockLow = true, bool bLockUp = true)
        {
            this.floorID = nFloorID;
            this.low = dLow;
            this.up = dUp;
            this.isLockLow = bLockLow;
            this.isLockUp = bLockUp;
        }

        /// <summary>
        /// Copies all five values through the accessors, so changing a lock on the copy leaves the
        /// source unchanged.
        /// </summary>
        public FloorRange(FloorRange range)
        {
            this.low = range.Low();
            this.up = range.Up();
            this.isLockUp = range.LockUp();
            this.isLockLow = range.LockLow();
            this.floorID = range.FloorID();
        }

        public double Low()
        {
            return low;
        }
        public double Up()
        {
            return up;
        }
        public bool LockLow()
        {
            return isLockLow;
        }
        public bool LockUp()
        {
            return isLockUp;
        }
        public int FloorID()
        {
            return floorID;
        }

        public void SetLockLow(bool bLockLow)
        {
            isLockLow = bLockLow;
        }
        public void SetLockUp(bool bLockUp)
        {
            isLockUp = bLockUp;
        }
    }
}
