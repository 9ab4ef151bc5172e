/*
 * Packages the current working directory into a zip archive and publishes it under that
 * directory's htdocs\distro folder. Main derives every path from the current directory and its
 * parent. It clears the old distro folder and any leftover archive, zips the source into the
 * parent folder, recreates distro, copies the archive in, and then deletes the temporary archive.
 * Distro is deleted before zipping so older published archives are not packed again. Failures in
 * the delete and create steps print the exception and exit with code 1.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security;

namespace ConsoleApplication
{
    class Program
    {
        // Demonstrates: 
        //      ZipFile.CreateFromDirectory() 
        // A SecurityException is thrown if the caller does not have the required permission.

        static void Main(string[] args)
        {
            string dir = null;
            string site = null;
            string siteDistro = null;
            string distroZip = null;

            string thisDir = null;
            string thisName = null;

            string savedName = null;
            string savedNameDir = null;

            string homeDir = null;

            try
            {
                homeDir = Directory.GetCurrentDirectory();

                thisName = System.IO.Path.GetFileName(homeDir);
                // For a current directory C:\work\mysite, thisName is "mysite" and savedName is
                // "mysite.zip".
                savedName = thisName + ".zip";

                Console.WriteLine("starting directory is {0}", homeDir);

                DirectoryInfo dirInfo = Directory.GetParent(homeDir);

                thisDir = dirInfo.FullName;

                // the name of the site can differ from the directory that contains the site to be packaged
                // a proper .zip file can be different from the directory containing the packaged site

                dir = thisDir + "\\" + thisName;
                // Rebuilt from parent plus name, this names the same folder as homeDir, here
                // C:\work\mysite, using Windows separators.
                Console.WriteLine("The site source directory is {0}", dir);

                // does it exist
                if (!Directory.Exists(dir))
                {
                    Console.WriteLine("Source directory missing: {0}", dir);
                    Environment.Exit(1);
                }

                // The archive is built at C:\work\mysite.zip, outside the source tree, so it
                // cannot end up inside itself.
                site = thisDir + "\\" + savedName;

                savedNameDir = site;

                // set the destination filename in the distribution directory
                siteDistro = thisDir + "\\" + thisName + "\\htdocs\\distro\\";

                // delete the directory for distro
                if (Directory.Exists(siteDistro))
                {
                    try
                    {
                        // The recursive delete removes the previously published archive along with
                        // everything else under distro.
                        Directory.Delete(siteDistro, true);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        Console.WriteLine("Hakemiston poisto ei onnistu: {0}", siteDistro);
                        Environment.Exit(1);
                    }
                }

                distroZip = System.IO.Path.Combine(siteDistro, savedName);
                if (File.Exists(distroZip))
                {
                    try
                    {
                        File.Delete(distroZip);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        Environment.Exit(1);
                    }
                }

                if (File.Exists(site))
                {
                    try
                    {
                        // ZipFile.CreateFromDirectory throws IOException when the destination file
                        // already exists, so a leftover archive from an earlier run must go first.
                        File.Delete(site);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        Environment.Exit(1);
                    }
                }
                // With includeBaseDirectory true, the entries sit under a "mysite/" folder inside
                // the archive.
                ZipFile.CreateFromDirectory(dir, site, CompressionLevel.Optimal, true);

                // check to see if dir exists
                if (!Directory.Exists(siteDistro))
                {
                    try
                    {
                        // CreateDirectory also creates any missing parents, such as htdocs.
                        Directory.CreateDirectory(siteDistro);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        Environment.Exit(1);
                    }
                }

                // The archive is copied to C:\work\mysite\htdocs\distro\mysite.zip, overwriting
                // any existing file.
                File.Copy(savedNameDir, distroZip, true);

                if (File.Exists(site))
                {
                    try
                    {
                        // Removing the temporary archive leaves only the published copy.
                        File.Delete(site);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        Environment.Exit(1);
                    }
                }

            }
            catch (SecurityException e)
            {
                // Only SecurityException is caught here; other exceptions from zipping or copying
                // propagate out of Main.
                Console.WriteLine("The caller does not have the required permission.");
                e.ToString();
                Environment.Exit(1);
            }
        }
    }
}
