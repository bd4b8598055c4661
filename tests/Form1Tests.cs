/*
 * Drives Form1 as a real window and checks what it shows, writes and says. Each test moves the
 * current directory into a fresh temp folder and deletes webcam.config beside the program, so the
 * form sees only a config the test wrote. Open shows the form inside CloseBoxes, whose timer shuts
 * every message box and records its text in messages for the asserts. Tests run one at a time
 * because they share the current directory and that config file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebcamConfig.Tests
{
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Same order as Fields; index 6 is the password field.
        /// </summary>
        static readonly string[] Defaults = { "Camera.exe", "Camera", "\\My Documents\\My Pictures", "IMAGE_*.jpg",
            "MyFtpServer", "MyUserName", "MyPassword", "/webcam", "webcamimage.jpg" };

        // The program's folder holds webcam.config; each test starts from another folder
        readonly string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "webcam.config");
        readonly string oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// A random name gives each test its own folder, which Dispose deletes with its contents.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly List<string> messages = new List<string>();
        Form1 form;

        public Form1Tests()
        {
            Directory.CreateDirectory(folder);
            // Moving away from the program's folder lets the save test show the file is written
            // beside the program, not in the current directory.
            Environment.CurrentDirectory = folder;
            // File.Delete does not throw when the file is absent, so every test can start without
            // a config.
            File.Delete(config);
        }

        public void Dispose()
        {
            // OK and Cancel dispose the form themselves, so this only disposes a form left open.
            if (form != null && !form.IsDisposed)
                form.Dispose();
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(folder, true);
            File.Delete(config);
        }

        // Runs the action; a timer closes each message box it opens and keeps its text.
        void CloseBoxes(Action action)
        {
            // This Windows Forms timer ticks on the UI thread, and a modal message box keeps
            // pumping messages, so the ticks still arrive while the box blocks action.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                // ToList copies the forms first, because closing a box changes
                // Application.OpenForms while it is being read.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
                {
                    // Mono's message box keeps its message in this field
                    messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            action();
            // Boxes opened after action returns are no longer caught.
            timer.Dispose();
        }

        void Open()
        {
            form = new Form1();
            // Passing Show as the action catches any box raised while the form loads.
            CloseBoxes(form.Show);
        }

        // The nine fields, in their order on the dialog
        TextBox[] Fields
        {
            // Sorting by Top rather than control order makes indexes follow the dialog from top to
            // bottom.
            get { return form.Controls.OfType<TextBox>().OrderBy(tb => tb.Top).ToArray(); }
        }

        Button Button(string text)
        {
            return form.Controls.OfType<Button>().Single(b => b.Text == text);
        }

        [Fact]
        public void Start_WithNoConfig_ShowsDefaultsAndSaysANewFileWillBeCreated()
        {
            Open();

            Assert.Equal("WebcamConfig", form.Text);
            Assert.Equal(Defaults, Fields.Select(tb => tb.Text));
            Assert.Equal('*', Fields[6].PasswordChar);
            Assert.Equal(9, form.Controls.OfType<Label>().Count());
            Assert.NotNull(Button("OK"));
            Assert.NotNull(Button("Cancel"));
            Assert.Equal(new[] { "A new webcam.config file will be created." }, messages);
        }

        [Fact]
        public void Load_FillsEachFieldFromItsAttribute_AndKeepsTheDefaultOfAMissingOne()
        {
            File.WriteAllText(config, "<configuration><settings cameraApp=\"a.exe\" cameraWindow=\"b\" " +
                "watchedFolder=\"\\c\" watchedFiles=\"d*.jpg\" server=\"e\" user=\"f\" password=\"g\" destinationPath=\"/h\" /></configuration>");

            Open();

            // The config has no attribute for the ninth field, so it keeps its default.
            Assert.Equal(new[] { "a.exe", "b", "\\c", "d*.jpg", "e", "f", "g", "/h", "webcamimage.jpg" }, Fields.Select(tb => tb.Text));
            Assert.Empty(messages);
        }

        [Fact]
        public void Load_WithFaultyConfig_SaysSoAndKeepsDefaults()
        {
            // The XML stops mid-element, so reading it fails.
            File.WriteAllText(config, "<configuration><settings server=\"e\"");

            Open();

            Assert.Equal(new[] { "webcam.config file is faulty" }, messages);
            Assert.Equal(Defaults, Fields.Select(tb => tb.Text));
        }

        [Fact]
        public void Save_WritesAllNineFieldsAndCloses_AndTheyLoadBack()
        {
            Open();
            string[] values = { "a.exe", "b", "\\c", "d*.jpg", "e", "f", "g", "/h", "i.jpg" };
            for (int i = 0; i < 9; i++)
                Fields[i].Text = values[i];

            Button("OK").PerformClick();

            Assert.True(form.IsDisposed);
            Assert.True(File.Exists(config));
            // This relative path points into the temp folder.
            Assert.False(File.Exists("webcam.config"));
            messages.Clear();
            Open();
            Assert.Equal(values, Fields.Select(tb => tb.Text));
            Assert.Empty(messages);
        }

        [Fact]
        public void Save_WithAFieldHoldingAQuoteLessThanGreaterThanOrAmpersand_IsRefused()
        {
            Open();
            string[] wrong = { "a\"b", "a<b", "a>b", "a&b" };
            for (int i = 0; i < wrong.Length; i++)
            {
                messages.Clear();
                // 2 * i + 1 gives fields 1, 3, 5 and 7, so each character is tried in a different
                // field.
                TextBox field = Fields[2 * i + 1];
                string old = field.Text;
                field.Text = wrong[i];

                // The refusal shows a box, and without CloseBoxes PerformClick would wait on it
                // forever.
                CloseBoxes(Button("OK").PerformClick);

                Assert.Equal(new[] { "Wrong characters" }, messages);
                // The refused field must receive focus.
                Assert.Same(field, form.ActiveControl);
                Assert.False(File.Exists(config));
                Assert.True(form.Visible);
                // Restoring the text leaves only one wrong field in the next round.
                field.Text = old;
            }
        }

        [Fact]
        public void Cancel_ClosesWithoutWriting()
        {
            Open();
            Fields[4].Text = "OtherServer";

            Button("Cancel").PerformClick();

            Assert.True(form.IsDisposed);
            Assert.False(File.Exists(config));
        }
    }
}
