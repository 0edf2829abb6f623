using Xunit;

namespace KnowledgeManagerLib.Tests
{
    public class RightCheckTests
    {
        [Fact]
        public void CreatorMayDeleteAndManageRights()
        {
            Host.SignIn(5, "zhang");
            KnowledgeUserRight right = new KnowledgeUserRight();
            Assert.True(right.IsDelRight(1, 5, false));
            Assert.False(right.IsDelRight(1, 6, false));
            Assert.True(right.IsPowerRight(5));
        }
    }
}
