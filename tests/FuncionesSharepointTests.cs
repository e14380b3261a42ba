using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using SolvaRa;
using Xunit;

public class FuncionesSharepointTests
{
    public FuncionesSharepointTests()
    {
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
        SPSite.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content.xml"));
    }

    static List<string> L(params string[] values)
    {
        return new List<string>(values);
    }

    [Fact]
    public void ListHelpersAddReadUpdateAndDeleteItems()
    {
        // Home already holds ID 1, so lastId is 1 and O'Brien gets ID 2.
        int id = FuncionesSharepoint.AddItemToListID("Menu", L("O'Brien", "1"), L("Title", "Level"));
        Assert.Equal("O'Brien", FuncionesSharepoint.getItemFromList(id, "Menu")["Title"]);
        Assert.Equal(id, FuncionesSharepoint.getItemFromList("O'Brien", "Menu")["ID"]);
        Assert.True(FuncionesSharepoint.UpdateItem("Menu", L("2"), L("Level"), id));
        Assert.Equal("2", FuncionesSharepoint.getItemFromList(id, "Menu")["Level"]);
        Assert.True(FuncionesSharepoint.AddItemToList("Menu", L("About"), L("Title")));
        // IDs only grow: About took id + 1, so News gets id + 2, that is 4 when id is 2.
        Assert.Equal(id + 2, FuncionesSharepoint.AddItemToListItem("Menu", L("News"), L("Title"))["ID"]);
        // Home plus the three items added above; the delete comes after this count.
        Assert.Equal(4, FuncionesSharepoint.getItemsFromList("Menu").Count);
        FuncionesSharepoint.DeleteItem("Menu", id);
        // Once the item is deleted, a lookup by title gives null, while a lookup by ID throws
        // ArgumentException, as the stub's GetItemById does for a missing ID.
        Assert.Null(FuncionesSharepoint.getItemFromList("O'Brien", "Menu"));
        Assert.Throws<ArgumentException>(() => FuncionesSharepoint.getItemFromList(id, "Menu"));
    }

    [Fact]
    public void ListsOfDifferentLengthsWriteNothingAndAnUnknownColumnIsNamed()
    {
        // Value and column lists of different lengths make each helper return its failure value:
        // false, -1 or null.
        Assert.False(FuncionesSharepoint.AddItemToList("Menu", L("About"), L()));
        Assert.Equal(-1, FuncionesSharepoint.AddItemToListID("Menu", L("About"), L()));
        Assert.Null(FuncionesSharepoint.AddItemToListItem("Menu", L("About"), L()));
        Assert.False(FuncionesSharepoint.UpdateItem("Menu", L("About", "2"), L("Title"), 1));
        // An unknown column makes the helper throw a plain Exception whose message names the
        // column after NombreParametro:.
        Exception e = Assert.Throws<Exception>(() => FuncionesSharepoint.AddItemToList("Menu", L("About", "red"), L("Title", "Colour")));
        Assert.Contains("NombreParametro: Colour", e.Message);
        // None of the failed calls left an item behind, not even the one whose Title column was
        // valid.
        Assert.Single(FuncionesSharepoint.getItemsFromList("Menu"));
        Assert.Equal("Home", FuncionesSharepoint.getItemFromList(1, "Menu")["Title"]);
    }

    [Fact]
    public void UploadFileToFolderStoresTheFileOrGivesUpOnAMissingOneAndGetUserFindsAUser()
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
        FuncionesSharepoint.UploadFileToFolder(Path.GetDirectoryName(file), "Shared Documents", Path.GetFileName(file));
        Assert.Equal(new byte[] { 1, 2, 3 }, SPControl.GetContextWeb(HttpContext.Current).Folders["Shared Documents"].Files[Path.GetFileName(file)]);
        Assert.Equal("admin", FuncionesSharepoint.getUser("admin").LoginName);
        HttpContext context = HttpContext.Current;
        // The upload runs on another thread, which is given the test's HttpContext, so a call that
        // never returns fails the test after 30 seconds instead of hanging the run.
        Task<Exception> missing = Task.Run(() => { HttpContext.Current = context; return Record.Exception(() => FuncionesSharepoint.UploadFileToFolder(Path.GetDirectoryName(file), "Shared Documents", "missing.txt")); });
        Assert.True(missing.Wait(TimeSpan.FromSeconds(30)), "the upload of a missing file never ends");
        Assert.IsType<FileNotFoundException>(missing.Result);
    }
}
