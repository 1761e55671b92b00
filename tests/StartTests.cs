/*
 * Starting App is expected to set Strings.Culture, CurrentCulture and CurrentUICulture from the
 * culture init parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using SDBackup.Resources;
using Xunit;

namespace SDBackup.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("culture=ja-JP", "ja-JP")]
        [InlineData("isMEGAMODE=true,culture=not a culture!", "en-US")]
        public void StartSetsTheCulturesAndShowsMainPage(string initParams, string culture)
        {
            App app = Plugin.Start<App>(new Uri("http://127.0.0.1:8080/"), initParams);

            Assert.IsType<MainPage>(app.RootVisual);
            Assert.Equal(culture, Strings.Culture.Name);
            Assert.Equal(culture, CultureInfo.CurrentCulture.Name);
            Assert.Equal(culture, CultureInfo.CurrentUICulture.Name);
        }
    }
}
