/*
 * Tests TransparentWindow by running its Main on a background STA thread, sending lines through
 * the "MyPipe" named pipe and reading its private messages and currentMessageIndex fields by
 * reflection. StartMain waits for two open forms, then each test finds the text window or
 * BackgroundForm in Application.OpenForms. Closing the background form ends Main, and the test
 * then joins its thread.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Each TransparentWindow starts its own "MyPipe" server, so every test connects once and lets that
// server end before the next one starts.
public class TransparentWindowTests
{
    private static void WriteToPipe(params string[] lines)
    {
        using (var client = new NamedPipeClientStream(".", "MyPipe", PipeDirection.Out))
        {
            // Connect waits at most ten seconds for the window's server, then throws
            // TimeoutException and fails the test.
            client.Connect(10000);
            using (var writer = new StreamWriter(client))
            {
                foreach (string line in lines)
                {
                    writer.WriteLine(line);
                }
            }
        }
        // The server has read every line once its name can be taken again.
        for (int i = 0; ; i++)
        {
            // Creating a server with the name throws IOException while another server still holds
            // it; 100 retries 100 ms apart allow about ten seconds, and the next failure escapes
            // and fails the test.
            try
            {
                new NamedPipeServerStream("MyPipe", PipeDirection.In).Dispose();
                return;
            }
            catch (IOException) when (i < 100)
            {
                Thread.Sleep(100);
            }
        }
    }

    private static T Field<T>(TransparentWindow window, string name)
    {
        return (T)typeof(TransparentWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
    }

    private static Thread StartMain()
    {
        var main = new Thread(TransparentWindow.Main);
        main.SetApartmentState(ApartmentState.STA);
        // A test whose window stays open must not keep the test host running.
        main.IsBackground = true;
        main.Start();
        // Without this wait OpenForm could run before the forms open and return null.
        while (Application.OpenForms.Count < 2)
        {
            Thread.Sleep(50);
        }
        return main;
    }

    private static T OpenForm<T>() where T : Form
    {
        foreach (Form form in Application.OpenForms)
        {
            if (form is T found)
            {
                return found;
            }
        }
        return null;
    }

    private static void CloseBackground()
    {
        Form background = OpenForm<TransparentWindow.BackgroundForm>();
        // Close runs on the form's own UI thread through Invoke, since this test thread does not
        // own it.
        background.Invoke((Action)background.Close);
    }

    [Fact]
    public void FiveLinesFromThePipeBecomeTheFiveValuesInOrder()
    {
        Thread main = StartMain();
        TransparentWindow window = OpenForm<TransparentWindow>();

        WriteToPipe("Carregando", "85%", "1h 20m", "4000 mAh", "95%");

        Assert.Equal(new[] { "Carregando", "85%", "1h 20m", "4000 mAh", "95%", null, null }, Field<string[]>(window, "messages"));
        Assert.Equal(0, Field<int>(window, "currentMessageIndex"));
        CloseBackground();
        main.Join(10000);
    }

    [Fact]
    public void LinesWhileNoFormIsOpenAreDropped()
    {
        // The window is only constructed, never shown, so Application.OpenForms holds no form when
        // the line arrives.
        using (var window = new TransparentWindow())
        {
            WriteToPipe("Carregando");

            Assert.Null(Field<string[]>(window, "messages")[0]);
            Assert.Equal(0, Field<int>(window, "currentMessageIndex"));
        }
    }

    [Fact]
    public void ClosingTheBackgroundFormEndsTheTextWindow()
    {
        Thread main = StartMain();

        CloseBackground();

        Assert.True(main.Join(10000));
        Assert.Null(OpenForm<TransparentWindow>());
        // An empty write still connects once, letting this test's server end before the next test
        // starts its own.
        WriteToPipe();
    }
}
