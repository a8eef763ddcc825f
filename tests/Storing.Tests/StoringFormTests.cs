/*
 * Drives the storing screen end to end through Terminal: rows are picked in the list, text is
 * entered, typed or scanned and keys are pressed. The tests then check control texts, the Boxes
 * texts, and the task and line objects that terminal.Task and terminal.Line return. Task 1001 is
 * the storing task taken from row 0 and 2001 is the reserve task taken from row 1; each test
 * disposes its Terminal when it ends.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using KTCommon.Controls;
using KTCommon.v1;
using Xunit;

namespace Storing.Tests
{
    public class StoringFormTests
    {
        /// <summary>
        /// Takes the storing task from row 0 and attaches bucket B-001 to it.
        /// </summary>
        private static void TakeStoringTaskWithBucket(Terminal terminal)
        {
            terminal.Pick(0);
            terminal.Enter("textBoxBucketSlot", "B-001");
        }

        [Fact]
        public void StartShowsTheTaskTypeList()
        {
            using (Terminal terminal = new Terminal())
            {
                GridView grid = terminal.Find<GridView>("gridView");
                Assert.True(grid.Visible);
                Assert.Equal("Тип задания", grid.Title);
                // The second column holds the type captions; the first column is the id that
                // OnSelect receives.
                Assert.Equal(new[] { "На склад", "Распр. резерва" }, terminal.Rows().Select(r => r.SubItems[1].Text));
            }
        }

        [Theory]
        [InlineData(0, "1001", "ST-1001 :: ООО Ромашка", "", "Корзина не найдена")]
        [InlineData(1, "2001", "RA-2001 :: ООО Весна", "B-003", "Корзина - ОК")]
        public void TakingATaskOfEachType(int row, string id, string title, string bucket, string status)
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Pick(row);

                Assert.Equal(title, terminal.Form.Text);
                Assert.Equal(bucket, terminal.Text("textBoxBucketSlot"));
                Assert.Equal(status, terminal.Text("statusBar"));
                // HandOutTask on the server marks the task it hands out stsInProgress.
                Assert.Equal(TaskStatus.stsInProgress, terminal.Task(id).Status);
            }
        }

        [Fact]
        public void BucketIsAttachedByItsCode()
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Pick(0);
                terminal.Enter("textBoxBucketSlot", "B-999");
                // The text matches the NotFoundException message that AttachBucket throws when no
                // bucket has the code.
                Assert.Equal(new[] { "Корзина не найдена" }, terminal.Boxes);

                terminal.Enter("textBoxBucketSlot", "B-001");

                Assert.Equal("Корзина - ОК", terminal.Text("statusBar"));
                Assert.Equal("B-001", terminal.Task("1001").Bucket.Code);
                Assert.True(terminal.Find<TextBox>("textBoxOfferingCode").Enabled);
            }
        }

        [Fact]
        public void ProductIsFoundByBarcodeAndItsPackPicked()
        {
            using (Terminal terminal = new Terminal())
            {
                TakeStoringTaskWithBucket(terminal);
                terminal.Enter("textBoxOfferingCode", "0000000000000");
                Assert.Equal(new[] { "Продукт не найден!" }, terminal.Boxes);

                terminal.Enter("textBoxOfferingCode", "4600000000028");
                Assert.Equal("Молоко 1 л", terminal.Text("labelOffering"));
                Assert.Equal("Штрих-коды", terminal.Find<GridView>("gridView").Title);

                terminal.Pick(1);

                Assert.Equal("12", terminal.Text("textBoxQuantifier"));
                Assert.Equal("12", terminal.Text("textBoxTotalQuantity"));
            }
        }

        [Fact]
        public void QuantityIsCountedIntoTheBucket()
        {
            using (Terminal terminal = new Terminal())
            {
                TakeStoringTaskWithBucket(terminal);
                terminal.Enter("textBoxOfferingCode", "4600000000035");
                terminal.Type("textBoxQuantity", "3");
                // 36 and the 2.5 below agree on a quantifier of 12 for this barcode: 3 × 12 = 36
                // and 30 / 12 = 2.5.
                Assert.Equal("36", terminal.Text("textBoxTotalQuantity"));
                terminal.Type("textBoxTotalQuantity", "30");
                // Built with ToString so the expected text uses the current culture's decimal
                // separator.
                Assert.Equal(2.5m.ToString(), terminal.Text("textBoxQuantity"));

                terminal.Press("textBoxTotalQuantity", Keys.Return);
                // The server's AddToBucket adds the posted Quantity to the line's OnBucketSlot.
                Assert.Equal(30, terminal.Line("1001-2").OnBucketSlot);

                terminal.Enter("textBoxOfferingCode", "4600000000028");
                terminal.Enter("textBoxTotalQuantity", "19");
                Assert.Equal(new[] { "Недопустимое количество: Значение должно быть больше 0 и меньше/равно 18" }, terminal.Boxes);

                terminal.Enter("textBoxTotalQuantity", "18");

                // 48 is 30 + 18, so the refused 19 added nothing and the second barcode adds to
                // the same line, 1001-2.
                Assert.Equal(48, terminal.Line("1001-2").OnBucketSlot);
                // The panel is expected once Filled answers Terminate, that is, when some line has
                // quantity in the bucket and every line's rest, InTask minus its bucket and
                // regular quantities, is 0 or less.
                Assert.True(terminal.Find<Panel>("panelRegularSlot").Visible);
            }
        }

        [Fact]
        public void ProductListShowsPagesInColoursAndOpensARow()
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Press(null, Keys.F3);
                Assert.Equal(new[] { "Не выбрано задание!" }, terminal.Boxes);
                TakeStoringTaskWithBucket(terminal);
                terminal.Enter("textBoxOfferingCode", "4600000000066");
                terminal.Enter("textBoxTotalQuantity", "2");

                terminal.Enter("textBoxOfferingCode", "");
                Assert.Equal("Продукты", terminal.Find<GridView>("gridView").Title);
                Assert.Equal(new[] { Color.Blue, Color.Black, Color.Green, Color.Red, Color.Violet },
                    terminal.Rows().Select(r => r.ForeColor));
                // Pages come from getOfferingsList as Skip((page - 1) * 5).Take(5), so a first
                // page of 5 rows and a second of 1 mean the task has six lines; Right past the
                // last page leaves the single row shown.
                terminal.Press("listView", Keys.Right);
                Assert.Equal(new[] { "Йогурт" }, terminal.Rows().Select(r => r.SubItems[2].Text));
                terminal.Press("listView", Keys.Right);
                Assert.Equal(new[] { "Йогурт" }, terminal.Rows().Select(r => r.SubItems[2].Text));
                terminal.Press("listView", Keys.Left);
                Assert.Equal(5, terminal.Rows().Count);

                terminal.Pick(0);

                Assert.Equal("Сыр Российский", terminal.Text("labelOffering"));
            }
        }

        [Fact]
        public void F8OpensTheNextProductOnceABucketIsChosen()
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Pick(0);
                terminal.Press("textBoxBucketSlot", Keys.F8);
                Assert.Equal(new[] { "Не выбрано корзину!" }, terminal.Boxes);
                terminal.Enter("textBoxBucketSlot", "B-001");

                // offeringFromQueue hands out the first line whose rest is above 0.
                terminal.Press("textBoxOfferingCode", Keys.F8);

                Assert.Equal("Сыр Российский", terminal.Text("labelOffering"));
                Assert.Equal("6", terminal.Text("labelNeedQuantity"));
            }
        }

        [Fact]
        public void UnknownSlotIsRefused()
        {
            using (Terminal terminal = new Terminal())
            {
                TakeStoringTaskWithBucket(terminal);
                terminal.Press("textBoxOfferingCode", Keys.F7);
                // A storing task is checked by MoveToSlot against the server's StorageSlots list,
                // and Z-99 is not in it.
                Assert.Equal("Ячейка хранения", terminal.Text("labelRegularSlotCaption"));

                terminal.Enter("textBoxRegularSlot", "Z-99");

                Assert.Equal(new[] { "Ячейка не найдена" }, terminal.Boxes);
                Assert.False(terminal.Find<Panel>("panelRegularSlot").Visible);
            }
        }

        /// <summary>
        /// Takes reserve task 2001, opens its first line with rest left using F8 and enters 3 of
        /// it, which the later tests expect to leave the bucket holding all of the task's rest.
        /// </summary>
        private static void FillReserveTask(Terminal terminal)
        {
            terminal.Pick(1);
            terminal.Press("textBoxOfferingCode", Keys.F8);
            Assert.Equal("Чай черный", terminal.Text("labelOffering"));
            terminal.Enter("textBoxTotalQuantity", "3");
        }

        [Fact]
        public void WholeTaskIsClosedAndTheNextOneTaken()
        {
            using (Terminal terminal = new Terminal())
            {
                FillReserveTask(terminal);
                // GetCustomerSlotsByStoreTaskID joins the task's CustomerSlots with ", "; reserve
                // tasks are checked against these instead of StorageSlots.
                Assert.Equal("C-01, C-02", terminal.Text("labelRegularSlotCaption"));

                terminal.Enter("textBoxRegularSlot", "C-01");
                Assert.Equal(new[] { "Задание закрыто!" }, terminal.Boxes);
                Assert.Equal(TaskStatus.stsCompleted, terminal.Task("2001").Status);
                // MoveToSlot appends the slot only to lines with quantity in the bucket.
                Assert.Equal(new[] { "C-01" }, terminal.Line("2001-2").StoredSlots);
                Assert.Equal("[...]", terminal.Form.Text);
                Assert.Equal("Тип задания", terminal.Find<GridView>("gridView").Title);
                terminal.Pick(1);
                // HandOutTask finds no reserve task that is not completed and throws
                // NotFoundException with this text.
                Assert.Equal("Нет заданий", terminal.Boxes.Last());

                terminal.Press(null, Keys.F4);
                terminal.Pick(0);

                Assert.Equal("ST-1001 :: ООО Ромашка", terminal.Form.Text);
            }
        }

        [Fact]
        public void TaskWhoseBucketHoldsAllThatIsLeftGoesToTheSlot()
        {
            using (Terminal terminal = new Terminal())
            {
                FillReserveTask(terminal);
                terminal.Restart();

                // HandOutTask replies through Filled, so a task taken again comes back with
                // Terminate when its bucket holds all that is left.
                terminal.Pick(1);

                Assert.Equal("Задание выполнено", terminal.Text("statusBar"));
                Assert.True(terminal.Find<Panel>("panelRegularSlot").Visible);
                Assert.Equal("C-01, C-02", terminal.Text("labelRegularSlotCaption"));
            }
        }

        [Fact]
        public void ReserveLineAlreadyInTheBucketGoesStraightToTheSlot()
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Pick(1);

                terminal.Scan("4600000000097");

                Assert.True(terminal.Find<Panel>("panelRegularSlot").Visible);
                Assert.Equal("", terminal.Text("labelOffering"));
            }
        }

        [Fact]
        public void ScansGoToBucketThenProductThenSlot()
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Pick(0);
                terminal.Scan("B-001");
                Assert.Equal("B-001", terminal.Text("textBoxBucketSlot"));
                terminal.Scan("4600000000011");
                Assert.Equal("Сыр Российский", terminal.Text("labelOffering"));
                terminal.Type("textBoxTotalQuantity", "6");
                // The 6 typed for the open product reaches the bucket when the next product is
                // scanned.
                terminal.Scan("4600000000066");
                Assert.Equal(6, terminal.Line("1001-1").OnBucketSlot);
                Assert.True(terminal.Find<Panel>("panelRegularSlot").Visible);

                terminal.Scan("A-01-01");

                // MoveToSlot adds the 6 in the bucket to OnRegularSlot, so 10 means the line
                // started with 4 there.
                Assert.Equal(10, terminal.Line("1001-1").OnRegularSlot);
                Assert.Equal(new[] { "A-01-01" }, terminal.Line("1001-1").StoredSlots);
                Assert.False(terminal.Find<Panel>("panelRegularSlot").Visible);
            }
        }

        [Fact]
        public void EscapeClearsHidesAndClosesAfterConfirmation()
        {
            using (Terminal terminal = new Terminal())
            {
                TakeStoringTaskWithBucket(terminal);
                terminal.Type("textBoxOfferingCode", "123");
                // Here Escape first clears the typed code, on the slot box it hides the panel, and
                // only on an empty code box does it ask before exiting.
                terminal.Press("textBoxOfferingCode", Keys.Escape);
                Assert.Equal("", terminal.Text("textBoxOfferingCode"));
                terminal.Press("textBoxOfferingCode", Keys.F7);
                terminal.Press("textBoxRegularSlot", Keys.Escape);
                Assert.False(terminal.Find<Panel>("panelRegularSlot").Visible);

                terminal.Answer = DialogResult.No;
                terminal.Press("textBoxOfferingCode", Keys.Escape);
                Assert.Equal(new[] { "Подтверждение: Вы действительно желаете выйти?" }, terminal.Boxes);
                Assert.True(terminal.Form.Visible);
                terminal.Answer = DialogResult.Yes;
                terminal.Press("textBoxOfferingCode", Keys.Escape);

                Assert.True(terminal.Form.IsDisposed);
            }
        }

        [Fact]
        public void EmptyingTheProductCodeDropsTheProduct()
        {
            using (Terminal terminal = new Terminal())
            {
                TakeStoringTaskWithBucket(terminal);
                terminal.Enter("textBoxOfferingCode", "4600000000011");

                terminal.Type("textBoxOfferingCode", "");

                Assert.Equal("", terminal.Text("labelOffering"));
                Assert.Equal("Продукт не найден", terminal.Text("statusBar"));
            }
        }

        [Fact]
        public void ServerDownShowsTheErrorAndTheFormGoesOn()
        {
            using (Terminal terminal = new Terminal())
            {
                // Stop closes the listener, so the server's Listen loop ends when GetContext
                // throws, and DataFetcher's Send turns the failed request into an Error answer
                // with the exception's message.
                terminal.Server.Stop();

                terminal.Pick(0);

                Assert.Single(terminal.Boxes);
                Assert.NotEmpty(terminal.Boxes[0]);
                Assert.Equal("[...]", terminal.Form.Text);
                Assert.True(terminal.Form.Visible);
            }
        }
    }
}
