/*
 * Renders the method page against the in-process API and drives its grids and trees through the
 * DOM, signed in as admin. GridPageTest supplies the shared steps. Open disposes earlier
 * components, renders WFMethodView for a method oid and workflow key, and waits in stages until
 * the form has loaded. Settle polls the markup until it stops changing. Click settles the last
 * opened form, then finds and clicks the target in one dispatcher call. Tests that check stored
 * data open the form again, so what they assert comes back from the API. Draft tests read the
 * recorded localStorage.setItem calls, and Restore replays one of them through a getItem setup.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Pages.Methods;
using SharedUI.Shared.Workflow;

namespace SharedUI.Tests;

/// <summary>Opens methods of the seed on the method page, with the API in-process.</summary>
public abstract class GridPageTest : ProgramTest
{
    protected GridPageTest(ApiFactory api) : base(api)
    {
        // Every test in the derived classes runs as an authorized admin.
        AddAuthorization().SetAuthorized("admin");
        // The page script's registry: each opened method has one field, registered once.
        JSInterop.Setup<int>("mmJs.countControls", _ => true).SetResult(1);
    }

    /// <summary>
    /// Records the new form in the page field, which Click(Func) settles and dispatches through, so
    /// the form a test clicks on is always the one opened last.
    /// </summary>
    protected IRenderedComponent<WFMethodView> Open(int method, string waitFor, string context = "REG_PROCESS")
    {
        // Disposes the form rendered by an earlier Open in the same test, so a reopened form is
        // the only one rendering and holds what the API returns now.
        DisposeComponentsAsync().GetAwaiter().GetResult();
        // The draft keys asserted below end with "_6001_REG_PROCESS", so the method oid and this
        // context together make up the key under which a draft is stored.
        page = Render<WFMethodView>(p => p.Add(x => x.WFKey, context).Add(x => x.MethodOid, method));
        // The form is ready when its mode button is there.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(waitFor)), TimeSpan.FromSeconds(10));
        // A second readiness check: the form's buttons, including "Cancel Edit", are rendered.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("button"), b => b.TextContent.Trim() == "Cancel Edit"), TimeSpan.FromSeconds(10));
        // The form shows itself (and turns autosave on), or offers a draft, only once its autosave lookup is done.
        page.WaitForAssertion(() => Assert.True(page.FindAll(".mm-unsaved-changes").Any() || page.Find(".mm-method-fields").GetAttribute("style") == ""), TimeSpan.FromSeconds(10));
        // The staged waits can pass while later loading steps are still rendering, so the markup
        // is left to go quiet before the caller acts.
        Settle(page);
        return page;
    }

    /// <summary>The rows of the grid the user sees (the editable one; the read-only copy is hidden).</summary>
    protected static List<IElement> Rows(IRenderedComponent<WFMethodView> page) =>
        page.FindAll("table.mm-grid-table").First(t => t.Closest(".d-none") == null)
            .QuerySelectorAll("tbody tr:not(.mm-grid-row-messages)").Where(r => r.QuerySelector("td[colspan]") == null).ToList();

    /// <summary>
    /// Takes the trimmed text of the first cell of each visible row, which is the description
    /// column in the seeded grid.
    /// </summary>
    protected static List<string> Descriptions(IRenderedComponent<WFMethodView> page) =>
        Rows(page).Select(r => r.QuerySelector("td")!.TextContent.Trim()).ToList();

    /// <summary>
    /// The action is matched as a prefix of the aria-label, so "Edit", "Save", "Delete" or "Move
    /// Up" pick the first matching link in the row. The lookup stays inside the lambda, so it runs
    /// against the markup current at the moment of the click.
    /// </summary>
    protected void Click(IRenderedComponent<WFMethodView> page, int row, string action) =>
        Click(() => Rows(page)[row].QuerySelectorAll("a[role=button]").First(a => a.GetAttribute("aria-label")!.StartsWith(action)));

    /// <summary>Waits until the form stops rendering (its loading steps run one after another).</summary>
    protected static void Settle(IRenderedComponent<WFMethodView> page)
    {
        var markup = page.Markup;
        // Up to 30 polls of 150 ms, about 4.5 s in all. It returns as soon as two snapshots match,
        // and it also returns without failing if the markup is still changing after the last poll.
        for (int i = 0; i < 30; i++)
        {
            Thread.Sleep(150);
            var now = page.Markup;
            if (now == markup)
                return;
            markup = now;
        }
    }

    protected void Click(Func<IElement> find)
    {
        // Settles the field's form, not an argument, so Open must have run first; with no page
        // yet, Settle fails on a null component.
        Settle((IRenderedComponent<WFMethodView>)page!);
        // Found and clicked inside the renderer's dispatcher, so no render falls between the two.
        page!.InvokeAsync(() => find().Click()).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Set only by Open; null until the first form is opened.
    /// </summary>
    private IRenderedComponent<WFMethodView>? page;

    /// <summary>Adds a row with the grid's Add action; the index of the new row, in edit mode.</summary>
    protected int Add(IRenderedComponent<WFMethodView> page)
    {
        // New rows are expected at the end: with 3 rows, count is 3 and the added row is
        // Rows(page)[3].
        var count = Rows(page).Count;
        Click(() => page.FindAll(".mm-grid-global-actions button").First(b => b.TextContent == "Add"));
        // A text input in the new row shows that it opened in edit mode.
        page.WaitForAssertion(() => Assert.NotNull(Rows(page)[count].QuerySelector("input[type=text]")), TimeSpan.FromSeconds(10));
        return count;
    }

    /// <summary>
    /// Method 6001 is the seeded grid. Waiting for a body cell means at least one row has rendered.
    /// </summary>
    protected IRenderedComponent<WFMethodView> OpenGrid() => Open(6001, "table.mm-grid-table tbody tr td");

    /// <summary>Opens the grid's method again, as a reload would, with the draft stored, and answers Yes to restore it.</summary>
    protected IRenderedComponent<WFMethodView> Restore(JSRuntimeInvocation draft)
    {
        // Answers getItem only for the draft's key (argument 0), returning the stored value
        // (argument 1), so the reopened form finds the draft that was written earlier.
        JSInterop.Setup<string>("localStorage.getItem", i => (string?)i.Arguments[0] == (string)draft.Arguments[0]!).SetResult((string)draft.Arguments[1]!);
        // Waits only for a button, because a form holding a draft shows the restore prompt rather
        // than its fields.
        var page = Open(6001, "button");
        Click(() => page.FindAll("button").First(b => b.TextContent.Trim() == "Yes"));
        return page;
    }
}

public class GridTests(ApiFactory api) : GridPageTest(api)
{
    [Fact]
    public void AGridShowsItsRows()
    {
        var page = OpenGrid();
        // The three seeded rows, in their stored order.
        Assert.Equal(new[] { "Cover letter", "Product summary", "Quality module" }, Descriptions(page));
        // The third row's drop-down cell shows its display text.
        Assert.Contains("PDF document", Rows(page)[2].TextContent);
    }

    [Fact]
    public void AGlobalActionOpensItsMethodInTheModal()
    {
        var page = OpenGrid();
        Click(() => page.FindAll(".mm-grid-global-actions button").First(b => b.TextContent == "New document"));
        // The hidden button stands for the page script's click that shows the modal.
        Click(() => page.Find("button[id^=mm-multiple-control-meditor-modal-button]"));
        // The modal has loaded the action's method once its body shows the "Pages" field.
        page.WaitForAssertion(() => Assert.Contains("Pages", page.Find(".modal .modal-body").TextContent), TimeSpan.FromSeconds(10));
    }


    [Fact]
    public void AGridOfKindMethodShowsEachRowThroughItsMethod()
    {
        // Method 6004 shows each grid row as a card rendering the fields of method 6003.
        var page = Open(6004, ".mm-method-editor-row");
        page.WaitForAssertion(() =>
        {
            // Cards inside a .d-none ancestor belong to the hidden read-only copy and are left
            // out.
            var cards = page.FindAll(".mm-method-editor-row").Where(c => c.Closest(".d-none") == null).ToList();
            Assert.Equal(2, cards.Count);
            // Read-only field ids are built from the method oid and the field name, as
            // m6003_PAGES-m-readonly.
            Assert.Contains("48", cards[0].QuerySelector("#m6003_PAGES-m-readonly")!.TextContent);
            Assert.Contains("Yes", cards[0].QuerySelector("#m6003_SIGNED-m-readonly")!.TextContent);
            Assert.Contains("6", cards[1].QuerySelector("#m6003_PAGES-m-readonly")!.TextContent);
        }, TimeSpan.FromSeconds(15));
    }

    [Fact]
    public void ATreeExpandsANodeIntoItsChildren()
    {
        var page = Open(6002, "ul[role=tree] li[role=treeitem]");
        // Before it is expanded, a node's children are not part of its markup.
        var anti = page.FindAll("li[role=treeitem]").First(li => li.TextContent.Contains("Anti-infectives"));
        Assert.DoesNotContain("Antibacterials", anti.TextContent);
        // The node is found again inside the click lambda, because the element found above can be
        // replaced by a later render.
        Click(() => page.FindAll("li[role=treeitem]").First(li => li.TextContent.Contains("Anti-infectives")).QuerySelector("span[role=button]")!);
        page.WaitForAssertion(() =>
        {
            // "\32 0" is the CSS escape for the id 20, because an id selector can't start with a
            // digit. The child list of node 20 has the id "20-items".
            var list = page.Find("ul#\\32 0-items");
            Assert.Contains("show", list.ClassName);
            Assert.Equal(new[] { "Antibacterials for systemic use", "Antimycotics for systemic use" },
                list.Children.Where(c => c.GetAttribute("role") == "treeitem").Select(c => c.QuerySelector("span > span")!.TextContent));
        }, TimeSpan.FromSeconds(10));
        // A second click on the same toggle collapses the list. The class is checked just after
        // the dispatched click, with no wait.
        Click(() => page.Find("li#\\32 0 > div span[role=button]"));
        Assert.DoesNotContain("show", page.Find("ul#\\32 0-items").ClassName);
    }

    [Fact]
    public void InReadOnlyModeATreesTogglePointsAtTheChildListItShows()
    {
        var page = Open(6002, "ul[role=tree] li[role=treeitem]");
        // Cancelling the edit puts the tree in read-only mode, which the disabled checkbox then
        // confirms.
        Click(() => page.Find("button.mm-btn-cancel"));
        page.WaitForAssertion(() => Assert.True(page.Find("li#\\32 0 input[type=checkbox]").HasAttribute("disabled")), TimeSpan.FromSeconds(10));
        Click(() => page.Find("li#\\32 0 > div span[role=button]"));
        page.WaitForAssertion(() =>
        {
            var (toggle, list) = (page.Find("li#\\32 0 > div span[role=button]"), page.Find("li#\\32 0 > ul"));
            Assert.Contains("show", list.ClassName);
            // The toggle's aria-controls and its Bootstrap collapse target both point at the id of
            // the list shown beneath it.
            Assert.Equal(list.Id, toggle.GetAttribute("aria-controls"));
            Assert.Equal("#" + list.Id, toggle.GetAttribute("data-bs-target"));
        }, TimeSpan.FromSeconds(10));
    }
}

/// <summary>Changes to the rows, each checked on a freshly opened form (what the API stored).</summary>
public class GridRowTests(ApiFactory api) : GridPageTest(api)
{
    [Fact]
    public void EditingATextADropDownAndABooleanCellAndSavingTheRowStoresThem()
    {
        var page = OpenGrid();
        Click(page, 0, "Edit");
        page.WaitForAssertion(() => Assert.NotNull(Rows(page)[0].QuerySelector("input[type=text]")), TimeSpan.FromSeconds(10));
        var row = Rows(page)[0];
        // Input raises the input event. The drop-down and checkbox below take Change.
        row.QuerySelector("input[type=text]")!.Input("Covering letter");
        // The option value "XML" is shown as "Structured XML" once the row is saved.
        Rows(page)[0].QuerySelector("select")!.Change("XML");
        var marketed = Rows(page)[0].QuerySelector("input[type=checkbox]")!;
        // The current state is read first, so the test flips whatever the seed holds and still
        // knows what to expect.
        var wasMarketed = marketed.HasAttribute("checked");
        marketed.Change(!wasMarketed);
        Click(page, 0, "Save");
        // The row leaving edit mode (no text input) marks the row save as done.
        page.WaitForAssertion(() => Assert.Null(Rows(page)[0].QuerySelector("input[type=text]")), TimeSpan.FromSeconds(10));

        // Reopened, so the assertions read what the API stored rather than the form's own state.
        page = OpenGrid();
        var saved = Rows(page).Single(r => r.TextContent.Contains("Covering letter"));
        Assert.Contains("Structured XML", saved.TextContent);
        Assert.Equal(!wasMarketed, saved.QuerySelector("input[type=checkbox]")!.HasAttribute("checked"));
    }

    [Fact]
    public void SavingTheMethodSavesTheGridsChangedRows()
    {
        var page = OpenGrid();
        Click(page, 2, "Edit");
        page.WaitForAssertion(() => Assert.NotNull(Rows(page)[2].QuerySelector("input[type=text]")), TimeSpan.FromSeconds(10));
        Rows(page)[2].QuerySelector("input[type=text]")!.Input("Quality module (rev. 2)");
        // The method's own Save, not the row's, so the edit reaches storage only through the save
        // of changed rows.
        Click(() => page.FindAll(".mm-method-buttons button").First(b => b.TextContent.Trim() == "Save"));
        // The loading modal reports the save, and the test waits up to 20 s for that report.
        page.WaitForAssertion(() => Assert.Contains("were saved", page.Find("#mm-method-loading-modal").TextContent), TimeSpan.FromSeconds(20));
        Assert.Contains("Quality module (rev. 2)", Descriptions(OpenGrid()));
    }

    [Fact]
    public void ARequiredCellLeftEmptyBlocksTheRowSaveWithItsMessage()
    {
        var page = OpenGrid();
        var before = Descriptions(page);
        var added = Add(page);
        // Only the description is filled in, so a required cell of the new row stays empty.
        Rows(page)[added].QuerySelector("input[type=text]")!.Input("Labelling");
        Click(page, added, "Save");
        page.WaitForAssertion(() => Assert.Contains("Required Field", Rows(page)[added].TextContent), TimeSpan.FromSeconds(10));

        // The refused row never reached the API: the reopened grid holds the same descriptions as
        // before.
        Assert.Equal(before, Descriptions(OpenGrid()));
    }

    [Fact]
    public void AGlobalActionsMethodSavedInTheModalAddsItsRowToTheGrid()
    {
        var page = OpenGrid();
        // The new row is expected at index count, right after the existing rows.
        var count = Rows(page).Count;
        Click(() => page.FindAll(".mm-grid-global-actions button").First(b => b.TextContent == "New document"));
        Click(() => page.Find("button[id^=mm-multiple-control-meditor-modal-button]"));
        page.WaitForAssertion(() => Assert.NotNull(page.Find(".modal #m6003_PAGES")), TimeSpan.FromSeconds(10));
        Settle(page);
        // Input and then Change, so the field gets both its input and its change event, as a user
        // edit would send them.
        page.Find(".modal #m6003_PAGES").Input("24");
        page.Find(".modal #m6003_PAGES").Change("24");
        Click(() => page.FindAll(".modal button").First(b => b.TextContent.Trim() == "Save"));
        // The row saved through the modal's method appears in the grid without a reopen.
        page.WaitForAssertion(() => Assert.Equal(count + 1, Rows(page).Count), TimeSpan.FromSeconds(20));
        Assert.Contains("24", Rows(page)[count].TextContent);
    }

    [Fact]
    public void UnsavedCellEditsAreKeptInTheDraftAndRestored()
    {
        var page = OpenGrid();
        Click(page, 1, "Edit");
        page.WaitForAssertion(() => Assert.NotNull(Rows(page)[1].QuerySelector("input[type=text]")), TimeSpan.FromSeconds(10));
        Rows(page)[1].QuerySelector("input[type=text]")!.Input("Product summary v2");
        // Each edit writes the draft through localStorage.setItem. The test waits for a write
        // whose value holds the new text.
        page.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations["localStorage.setItem"], i => ((string)i.Arguments[1]!).Contains("Product summary v2")), TimeSpan.FromSeconds(10));
        var draft = JSInterop.Invocations["localStorage.setItem"].Last(i => ((string)i.Arguments[1]!).Contains("Product summary v2"));
        // The draft key ends with the method oid and workflow key, matching the Open parameters.
        Assert.EndsWith("_6001_REG_PROCESS", (string)draft.Arguments[0]!);

        page = Restore(draft);
        // The restored row is back in edit mode and its input holds the drafted text.
        page.WaitForAssertion(() => Assert.Equal("Product summary v2", Rows(page)[1].QuerySelector("input[type=text]")?.GetAttribute("value")), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void NumberAndDecimalDropDownsCheckTheirLimitsOnEachPick()
    {
        // Volume: a number of at most 3 (its lowest is ""); Size (MB): a decimal of at least 1 (its highest is "").
        var page = Open(6005, "table.mm-grid-table");
        var added = Add(page);
        // Selects are found again on each call, since every pick re-renders the row.
        IElement Pick(int select) => Rows(page)[added].QuerySelectorAll("select")[select];
        // 5 is above the Volume maximum of 3, so the row shows the limit message.
        Pick(0).Change("5");
        page.WaitForAssertion(() => Assert.Contains("Max Value is 3", Rows(page)[added].TextContent), TimeSpan.FromSeconds(10));
        Pick(0).Change("2");
        page.WaitForAssertion(() => Assert.DoesNotContain("Max Value is 3", Rows(page)[added].TextContent), TimeSpan.FromSeconds(10));
        // 25 and the empty entry are both allowed for Size, a decimal with a minimum of 1, so
        // neither pick leaves a message.
        Pick(1).Change("25");
        // The empty entry of the list is picked too.
        Pick(1).Change("");
        // Messages show up only after a render, so the markup settles before the check that there
        // are none.
        Settle(page);
        Assert.Empty(Rows(page)[added].QuerySelectorAll(".mm-grid-cell-message"));
    }

    /// <summary>Adds a row of the description, as an Excel sheet, and saves it; the index of the row.</summary>
    private int AddAndSave(IRenderedComponent<WFMethodView> page, string description)
    {
        var added = Add(page);
        Rows(page)[added].QuerySelector("input[type=text]")!.Input(description);
        // Sets the drop-down to the "XLSX" option before the row save.
        Rows(page)[added].QuerySelector("select")!.Change("XLSX");
        Click(page, added, "Save");
        page.WaitForAssertion(() => Assert.Null(Rows(page)[added].QuerySelector("input[type=text]")), TimeSpan.FromSeconds(10));
        return added;
    }

    [Fact]
    public void AddDeleteAndMoveChangeTheStoredRows()
    {
        var page = OpenGrid();
        // Adds and saves, then reopens, so the positions below are the stored ones.
        AddAndSave(page, "Stability data");
        page = OpenGrid();
        var rows = Descriptions(page);
        Assert.Equal("Stability data", rows.Last());

        // With stored rows [Cover letter, Product summary, Quality module, Stability data], Move
        // Up on index 3 puts Stability data at index 2.
        Click(page, rows.Count - 1, "Move Up");
        page.WaitForAssertion(() => Assert.Equal("Stability data", Descriptions(page)[rows.Count - 2]));
        page = OpenGrid();
        // After the move, the stored last row is the one that was second to last, rows[2] in the
        // example.
        Assert.Equal(rows[rows.Count - 2], Descriptions(page).Last());

        // Stability data now sits at rows.Count - 2 on the reopened grid, and that is the row
        // deleted.
        Click(page, rows.Count - 2, "Delete");
        page.WaitForAssertion(() => Assert.DoesNotContain("Stability data", Descriptions(page)));
        // The stored rows are the original ones without the added row, in their original order.
        Assert.Equal(rows.Where(r => r != "Stability data"), Descriptions(OpenGrid()));
    }

    [Fact]
    public void AnItemMadeAfterARowWasDeletedHasOnlyItsOwnAttributeHistory()
    {
        var page = OpenGrid();
        var added = AddAndSave(page, "Variation letter");
        Click(page, added, "Delete");
        page.WaitForAssertion(() => Assert.DoesNotContain("Variation letter", Descriptions(page)));

        // Method 2007 is rendered with no workflow key, which makes a new item rather than a grid
        // row.
        var form = Render<WFMethodView>(p => p.Add(v => v.MethodOid, 2007));
        form.WaitForAssertion(() => Assert.Equal("", form.Find(".mm-method-fields").GetAttribute("style")), TimeSpan.FromSeconds(10));
        form.Find("#m2007_PURITY").Change("98");
        // Clicks inside WaitForAssertion, which retries until the Save button exists and the click
        // goes through. Ok confirms on the same pattern.
        form.WaitForAssertion(() => form.FindAll("button").First(b => b.TextContent.Trim() == "Save").Click(), TimeSpan.FromSeconds(10));
        form.WaitForAssertion(() => form.FindAll("button").First(b => b.TextContent.Trim().StartsWith("Ok")).Click(), TimeSpan.FromSeconds(20));

        // After the save the page has navigated to a URL whose last segment is the new item's oid.
        var oid = int.Parse(Services.GetRequiredService<NavigationManager>().Uri.Split('/').Last());
        var history = Render<WorkflowHistoryAttributes>(p => p.Add(c => c.NodeId, oid).Add(c => c.ApplyWfAttributes, true));
        history.WaitForAssertion(() => Assert.NotEmpty(history.FindAll("[aria-label^='Attribute: PURITY,']")), TimeSpan.FromSeconds(10));
        // The new item's history holds the attribute it set, and no DESCRIPTION from the grid row
        // deleted just before.
        Assert.Empty(history.FindAll("[aria-label^='Attribute: DESCRIPTION,']"));
    }
}

/// <summary>The local draft of a grid, and the ticks of a tree, each checked on a reopened form.</summary>
public class GridDraftAndTreeTests(ApiFactory api) : GridPageTest(api)
{
    /// <summary>
    /// The recorded localStorage calls of one kind, in the order the form made them.
    /// </summary>
    private IReadOnlyList<JSRuntimeInvocation> Storage(string call) => JSInterop.Invocations[$"localStorage.{call}"];

    /// <summary>Edits the text of a row; the index of the row, once the draft holds the text.</summary>
    private int EditRow(IRenderedComponent<WFMethodView> page, string description, string text)
    {
        // IndexOf returns -1 for an unknown description, and the Rows lookup below then fails.
        var row = Descriptions(page).IndexOf(description);
        Click(page, row, "Edit");
        page.WaitForAssertion(() => Assert.NotNull(Rows(page)[row].QuerySelector("input[type=text]")), TimeSpan.FromSeconds(10));
        Rows(page)[row].QuerySelector("input[type=text]")!.Input(text);
        // Returns only once a draft write holds the text, so callers can take the last setItem
        // call as the draft.
        page.WaitForAssertion(() => Assert.Contains(Storage("setItem"), i => ((string)i.Arguments[1]!).Contains(text)), TimeSpan.FromSeconds(10));
        return row;
    }

    [Fact]
    public void ARestoredRowShowsItsUntouchedCheckboxAsStored()
    {
        var row = EditRow(OpenGrid(), "Quality module", "Quality module v2");
        var draft = Storage("setItem").Last();
        var page = Restore(draft);
        page.WaitForAssertion(() => Assert.Equal("Quality module v2", Rows(page)[row].QuerySelector("input[type=text]")?.GetAttribute("value")), TimeSpan.FromSeconds(10));
        // The seeded Quality module row is ticked. Restoring the draft keeps that stored value
        // even though the edit never touched the checkbox.
        Assert.True(Rows(page)[row].QuerySelector("input[type=checkbox]")!.HasAttribute("checked"));
    }

    [Fact]
    public void AfterARestoredDraftAnotherRowOpensWithItsStoredCellsAndSavesThem()
    {
        EditRow(OpenGrid(), "Quality module", "Quality module v3");
        var draft = Storage("setItem").Last();
        var page = Restore(draft);
        var row = Descriptions(page).IndexOf("Product summary");
        Click(page, row, "Edit");
        // A row other than the drafted one opens with its stored text, not with blank or drafted
        // values.
        page.WaitForAssertion(() => Assert.Equal("Product summary", Rows(page)[row].QuerySelector("input[type=text]")?.GetAttribute("value")), TimeSpan.FromSeconds(10));
        // Its drop-down is preselected with the stored value DOCX, which the reopened grid shows
        // as "Word document".
        Assert.Equal("DOCX", Rows(page)[row].QuerySelector("select option[selected]")?.GetAttribute("value"));
        Click(page, row, "Save");
        page.WaitForAssertion(() => Assert.Null(Rows(page)[row].QuerySelector("input[type=text]")), TimeSpan.FromSeconds(10));
        Assert.Contains("Word document", Rows(OpenGrid()).Single(r => r.TextContent.Contains("Product summary")).TextContent);
    }

    [Fact]
    public void SavingTheEditedRowDropsItsDraft()
    {
        var page = OpenGrid();
        var row = EditRow(page, "Cover letter", "Cover letter v2");
        // Takes the counts before the save, so each check below compares only what the save added.
        var (writes, removals) = (Storage("setItem").Count, Storage("removeItem").Count);
        Click(page, row, "Save");
        // The draft is removed after its last write: a reopened form offers none.
        page.WaitForAssertion(() => Assert.Equal(removals + 1, Storage("removeItem").Count), TimeSpan.FromSeconds(10));
        Settle(page);
        // No setItem call came after the removal, so no draft is written back once the row is
        // saved.
        Assert.Equal(writes, Storage("setItem").Count);
        Assert.EndsWith("_6001_REG_PROCESS", (string)Storage("removeItem").Last().Arguments[0]!);
    }

    /// <summary>
    /// Tree items carry their node key as the li id.
    /// </summary>
    private static IElement Item(IRenderedComponent<WFMethodView> page, string key) => page.FindAll("li[role=treeitem]").First(li => li.Id == key);

    private void Expand(IRenderedComponent<WFMethodView> page, string key)
    {
        Click(() => Item(page, key).QuerySelector("span[role=button]")!);
        // Children render only after the node has loaded them, so the wait is for nested tree
        // items.
        page.WaitForAssertion(() => Assert.NotEmpty(Item(page, key).QuerySelectorAll("li[role=treeitem]")), TimeSpan.FromSeconds(10));
    }

    private static void Tick(IRenderedComponent<WFMethodView> page, string key)
    {
        // Settles first, so the checkbox changed is the one in the current markup.
        Settle(page);
        Item(page, key).QuerySelector("input[type=checkbox]")!.Change(true);
        // The tick reaches the field once the item has opened (loaded its children).
        page.WaitForAssertion(() => Assert.Null(Item(page, key).QuerySelector("ul [role=alert]")), TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Reads the checked attribute of the item's own checkbox, the first one within the li.
    /// </summary>
    private static bool Ticked(IRenderedComponent<WFMethodView> page, string key) => Item(page, key).QuerySelector("input[type=checkbox]")!.HasAttribute("checked");

    private void Save(IRenderedComponent<WFMethodView> page)
    {
        // The method-level Save, waited on through the loading modal's message.
        Click(() => page.FindAll(".mm-method-buttons button").First(b => b.TextContent.Trim() == "Save"));
        page.WaitForAssertion(() => Assert.Contains("were saved", page.Find("#mm-method-loading-modal").TextContent), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public void ATickedChildShowsTickedWhenReopenedAndSurvivesTheNextSave()
    {
        var page = Open(6002, "ul[role=tree] li[role=treeitem]");
        Expand(page, "10");
        // Ticks children under two expanded parents, 12 under 10 and 22 under 20, then saves both.
        Tick(page, "12");
        Expand(page, "20");
        Tick(page, "22");
        Save(page);

        page = Open(6002, "ul[role=tree] li[role=treeitem]");
        Expand(page, "10");
        Assert.True(Ticked(page, "12"));
        // The sibling 11 was never ticked, so reopening shows only the stored tick.
        Assert.False(Ticked(page, "11"));
        Tick(page, "11");
        // This save runs with node 20 left collapsed, so its ticked child 22 is not in the markup.
        Save(page);

        page = Open(6002, "ul[role=tree] li[role=treeitem]");
        Expand(page, "10");
        Expand(page, "20");
        // 22 is still ticked after the second save even though its parent was never expanded, and
        // 11 has been added beside 12.
        Assert.All(new[] { "11", "12", "22" }, key => Assert.True(Ticked(page, key)));
    }
}
