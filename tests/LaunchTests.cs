/*
 * Checks launch: the title shows the start button, the version and a ten-character UID, and
 * pressing start hides it and shows the price.
 */
using UnityEngine;
using Xunit;

public class LaunchTests : GameTest
{
    [Fact]
    public void Launch_ShowsStartButtonVersionUidAndPrice()
    {
        TopMng top = Scene<TopMng>(UiMng.mng.TopScene);
        Assert.True(top.StartBtnObj.activeInHierarchy);
        Assert.Matches(@"^Ver  1\.0\.0\nUID  [0-9a-zA-Z]{10}$", top.UserInfo.text);
        top.MenuCtr("start");
        Run(2);
        Assert.False(UiMng.mng.TopScene.activeSelf);
        Assert.Equal("¥ 240", Scene<StartMng>(UiMng.mng.StartScene).PriceText.text);
    }
}
