/*
 * Shows a small borderless overlay in the screen corner with five labelled text rows, layered over
 * a dimmed black backdrop window. A background thread reads lines from a named pipe and groups
 * them five at a time. Each full group is copied into the array that painting reads, and a repaint
 * is then queued on the UI thread. Closing the backdrop window ends the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;

public class TransparentWindow : Form
{
    private const int HWND_TOPMOST = -1;
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOZORDER = 0x0004;
    private const int windowWidth = 300;
    private const int windowHeight = 180;
    //array para armazenar as mensagens
    private string[] messages = new string[7];
    // The last full group, replaced whole on the pipe thread and read once by OnPaint.
    private string[] shownMessages = new string[7];
    /// <summary>
    /// Counts the lines received in the current group; it runs 0 to 4 and is reset when it reaches
    /// 5.
    /// </summary>
    private int currentMessageIndex = 0;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    public TransparentWindow()
    {
        FormBorderStyle = FormBorderStyle.None;
        WindowState = FormWindowState.Normal;
        TopMost = true;

        BackColor = Color.BlueViolet;
        // With the key equal to the back colour, every unpainted pixel is see-through, so only the
        // yellow text appears over the backdrop window.
        TransparencyKey = Color.BlueViolet;

        ShowInTaskbar = false;
        // Reads the extended style long at index -20 and writes it back with two extra flag bits
        // ORed in, keeping the existing bits.
        SetWindowLong(Handle, (-20), GetWindowLong(Handle, (-20)) | (0x00080000 | 0x00000020));

        Size = new Size(windowWidth, windowHeight);

        // Moves the window to 0,0; SWP_NOSIZE keeps the set size, and SWP_NOZORDER makes the
        // insert-after argument be ignored.
        SetWindowPos(Handle, (IntPtr)HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOZORDER);

        Thread pipeServerThread = new Thread(new ThreadStart(StartNamedPipeServer));
        // As a background thread, it does not keep the process alive after the forms close.
        pipeServerThread.IsBackground = true;
        pipeServerThread.Start();
    }

    public void StartNamedPipeServer()
    {
        using (var server = new NamedPipeServerStream("MyPipe", PipeDirection.In))
        {
            // Blocks until one client connects; once that client disconnects, the loop ends and no
            // further connection is accepted.
            server.WaitForConnection();

            using (var reader = new StreamReader(server))
            {
                while (true)
                {
                    string line = reader.ReadLine();
                    // ReadLine returns null only when the client has closed its end of the pipe.
                    if (line == null)
                    {
                        break;
                    }   
                    UpdateWindowText(line);
                }
            }
        }
    }

    public void UpdateWindowText(string text)
    {   
        // Lines that arrive while no form is open are dropped and do not advance the group count.
        if (Application.OpenForms.Count > 0)
        {
            //armazana a mensagem no array
            messages[currentMessageIndex] = text;
            currentMessageIndex++;
            
            //verifica se as 5 mensagens já foram recebidas
            if(currentMessageIndex == 5){
                currentMessageIndex = 0;
                // Cloning publishes a new array, so a paint already holding the old reference
                // keeps a complete group while the next lines overwrite messages.
                shownMessages = (string[])messages.Clone();
                UpdateText();
            }
            
        }
    }

    public void UpdateText()
    {
        // BeginInvoke queues Invalidate on the UI thread and returns at once, so the pipe thread
        // never waits for painting.
        BeginInvoke(new MethodInvoker(Invalidate)); // Força a janela a ser redesenhada(Forçar a janela a inicializar o método OnPaint())
    }

    // Sobrescreve o método OnPaint
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e); // Chama o método da classe base

        // Desenha o texto na janela
        using (Font font = new Font("Arial", 15, FontStyle.Bold))
        using (Brush brush = new SolidBrush(Color.Yellow))
        {
            float startX = 10;
            float startY = 10;
            // Reading the field once means all five rows come from the same group, even if a new
            // one is published mid-paint.
            string[] shown = shownMessages;
            // Before the first group arrives, the slots are null and concatenation yields just the
            // label, such as "Estado: ".
            e.Graphics.DrawString("Estado: "+shown[0], font, brush, startX, startY);
            e.Graphics.DrawString("Porcentagem: "+shown[1], font, brush, startX, startY+30);
            e.Graphics.DrawString("Tempo restante: "+shown[2], font, brush, startX, startY+60);
            e.Graphics.DrawString("Capacidade: "+shown[3], font, brush, startX, startY+90);
            e.Graphics.DrawString("Vida útil: "+shown[4], font, brush, startX, startY+120);
        }
    }

    [STAThread]
    public static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // Cria e exibe a janela opaca preta
        BackgroundForm backgroundForm = new BackgroundForm();
        backgroundForm.Show();

        // Cria e exibe a janela transparente com o texto
        Application.Run(new TransparentWindow());
    }

    // classe para a janela opaca preta
    public class BackgroundForm : Form
    {
        public BackgroundForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Normal;

            BackColor = Color.Black;
            Opacity = 0.3; // Ajusta a opacidade da janela
            TopMost = true;

            ShowInTaskbar = false;
            // Uses the outer class's private constants and user32 imports, which the nested class
            // can reach.
            SetWindowLong(Handle, (-20), GetWindowLong(Handle, (-20)) | (0x00080000 | 0x00000020));

            Size = new Size(windowWidth, windowHeight);
                
            SetWindowPos(Handle, (IntPtr)HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOZORDER);

            // Closing this backdrop window shuts down the whole message loop, including the text
            // window.
            FormClosed += (sender, e) => Application.Exit();
        }
    }
}
