// Stand-in for Rewired's ElementAssignmentConflictInfo: an existing binding that a new one collides with.
namespace Rewired
{
    public partial struct ElementAssignmentConflictInfo
    {
        public InputAction action;
        internal ActionElementMap elementMap;
    }
}
