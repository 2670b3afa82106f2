/*
 * Brings a fixed list of files in the working directory up to date with copies from a GitHub
 * branch, then starts the main program. It compares each local file's MD5 with the MD5 of the
 * downloaded remote copy and rewrites the file when they differ. The constructor starts the update
 * on the UI thread, and any exception that escapes the update is shown in the window before it
 * closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace updatergui
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One static client is shared by the hash check and the download for every file.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        // Укажите информацию о репозитории GitHub
        private static string repoOwner = "example-owner";
        private static string repoName = "AdminBinderGta5RP";
        private static string branch = "main";

        // Укажите основной EXE-файл, который нужно запустить после обновления
        private static string exeFile = "AdminBinder5RP.exe";

        // Укажите список файлов, которые нужно проверить и обновить
        private static string[] filesToCheck =
        {
            exeFile,
            "Newtonsoft.Json.dll",
            "WindowsInput.dll",
            "binder.json"
        };

        public MainWindow()
        {
            InitializeComponent();
            // Update runs on the UI thread until its first await, so it can touch controls
            // directly; the continuation runs only when it faults, and returns to the UI context
            // to set StatusText.
            Update().ContinueWith(async t =>
            {
                // A rethrown HttpRequestException from DownloadFileFromGitHub surfaces here as the
                // aggregate's inner exception.
                StatusText.Text = $"Ошибка: {t.Exception.InnerException.Message}";
                await Task.Delay(2000);
                this.Close();
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private async Task Update()
        {
            progressBar.Maximum = filesToCheck.Length;

            foreach (var file in filesToCheck)
            {
                // Null means the file is missing locally, which makes the status say install
                // rather than update.
                string localHash = ComputeMD5(file);
                string remoteHash = await GetGitHubFileHash(repoOwner, repoName, branch, file);

                // A null remote hash (fetch failed) leaves the file untouched and reports it as
                // current.
                if (remoteHash != null && localHash != remoteHash)
                {
                    StatusText.Text = $"{(localHash == null ? "Установка" : "Обновление")} {file}...";

                    // Загружаем файл напрямую, без сравнения
                    await DownloadFileFromGitHub(repoOwner, repoName, branch, file, localHash == null);
                    StatusText.Text = $"{file} {(localHash == null ? "установлен" : "обновлен")}";
                }
                else
                {
                    StatusText.Text = $"{file} актуален.";
                }

                // Обновляем ProgressBar только после проверки/обновления файла
                progressBar.Value += 1;

                await Task.Delay(500);  // Пауза между обработкой файлов (по желанию)
            }


            // После проверки всех файлов
            if (File.Exists(exeFile))
            {
                StatusText.Text = $"Запуск {exeFile}...";
                await Task.Delay(500);
                // The relative name resolves against the working directory, like every other path
                // here.
                Process.Start(new ProcessStartInfo(exeFile) { UseShellExecute = true });

                // Закрываем текущее окно
                this.Close();
            }
            else
            {
                StatusText.Text = $"Ошибка: {exeFile} не найден.";
                await Task.Delay(2000);

                // Закрываем текущее окно
                this.Close();
            }
        }

        private async Task<string> GetGitHubFileHash(string owner, string repo, string branch, string filePath)
        {
            try
            {
                // Built from the static repository fields, for example main/binder.json on the
                // configured repo.
                string url = $"https://raw.githubusercontent.com/{owner}/{repo}/{branch}/{filePath}";
                byte[] fileBytes = await client.GetByteArrayAsync(url);
                return ComputeMD5(fileBytes);
            }
            catch (HttpRequestException)
            {
                // The error is swallowed so that one unreachable file does not stop the loop.
                Console.WriteLine($"Не удалось получить {filePath} с GitHub.");
                return null;
            }
        }


        private async Task DownloadFileFromGitHub(string owner, string repo, string branch, string filePath, bool isNewFile)
        {
            try
            {
                string url = $"https://raw.githubusercontent.com/{owner}/{repo}/{branch}/{filePath}";
                byte[] fileBytes = await client.GetByteArrayAsync(url);
                // Overwrites the existing file in place or creates it when absent.
                File.WriteAllBytes(filePath, fileBytes);
                Console.WriteLine($"{filePath} {(!isNewFile ? "обновлён" : "установлен")}.");
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine($"Ошибка загрузки {filePath}: {ex.Message}");
                throw;
            }
        }


        private static string ComputeMD5(string filePath)
        {
            // A missing file yields null rather than an exception, so Update can tell install from
            // update.
            if (!File.Exists(filePath)) return null;

            using (FileStream stream = File.OpenRead(filePath))
            using (MD5 md5 = MD5.Create())
            {
                // Produces lowercase hex without separators, for example bytes AB 01 become
                // "AB-01" and then "ab01", so both overloads give comparable strings.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }

        private static string ComputeMD5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLower();
            }
        }
    }
}
