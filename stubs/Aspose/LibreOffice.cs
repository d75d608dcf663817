// Part of the Aspose stand-in (also used by the MyOffice stand-in): runs a headless LibreOffice
// to write a PDF, with a profile folder of its own per call so that conversions run in parallel.
using System.Diagnostics;

namespace StandIns
{
    public static class LibreOffice
    {
        /// <param name="pdfVersion">LibreOffice's SelectPdfVersion: 0 default, 1 to 3 PDF/A-1b to
        /// 3b, 15 and 16 PDF 1.5 and 1.6.</param>
        /// <param name="workFolder">Where the work files go; the system temp folder when null.</param>
        public static void ConvertToPdf(string input, string output, string filter, int pdfVersion,
            bool reduceImageResolution, string workFolder, string inFilter = null)
        {
            input = Path.GetFullPath(input);
            if (!File.Exists(input))
                throw new FileNotFoundException("File not found", input);

            var work = Path.Combine(Path.GetFullPath(workFolder ?? Path.GetTempPath()), "soffice-" + Guid.NewGuid().ToString("N"));
            var outDir = Path.Combine(work, "out");
            Directory.CreateDirectory(outDir);
            try
            {
                var options = $"{{\"SelectPdfVersion\":{{\"type\":\"long\",\"value\":\"{pdfVersion}\"}}" +
                              (reduceImageResolution ? ",\"ReduceImageResolution\":{\"type\":\"boolean\",\"value\":\"true\"}" : "") + "}";
                var start = new ProcessStartInfo("soffice")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                start.ArgumentList.Add("--headless");
                start.ArgumentList.Add("-env:UserInstallation=" + new Uri(Path.Combine(work, "profile")).AbsoluteUri);
                if (inFilter != null)
                    start.ArgumentList.Add("--infilter=" + inFilter);
                start.ArgumentList.Add("--convert-to");
                start.ArgumentList.Add($"pdf:{filter}:{options}");
                start.ArgumentList.Add("--outdir");
                start.ArgumentList.Add(outDir);
                start.ArgumentList.Add(input);

                using var process = Process.Start(start);
                var stdout = process.StandardOutput.ReadToEndAsync();
                var stderr = process.StandardError.ReadToEndAsync();
                process.WaitForExit();

                var result = Path.Combine(outDir, Path.GetFileNameWithoutExtension(input) + ".pdf");
                if (process.ExitCode != 0 || !File.Exists(result))
                    throw new InvalidOperationException($"LibreOffice did not convert {input}: {stdout.Result} {stderr.Result}".Trim());

                File.Move(result, Path.GetFullPath(output), true);
            }
            finally
            {
                try { Directory.Delete(work, true); } catch (IOException) { }
            }
        }
    }
}
