using Xunit;

namespace KnowledgeManagerLib.Tests
{
    public class RightCheckTests
    {
        [Fact]
        public void CreatorMayDeleteAndManageRights()
        {
            Host.Reset();
            KnowledgeUserRight right = new KnowledgeUserRight();
            Assert.True(right.IsDelRight(1, 2, false));
            Assert.False(right.IsDelRight(1, 3, false));
            Assert.True(right.IsPowerRight(2));
        }
    }
}
