/*
 * Imports uploaded scan files from a temporary store directory in two steps. LoadScanInfos reads
 * each file's scan header into ScanInfos, ticks files read with OK status and records the computer
 * node each one matches. After the view posts ScanInfos back, LoadScans imports each file under
 * ParentObjectId and writes the result onto its ScanInfo. Files are paired with ScanInfos by file
 * name, so ScanInfos must be filled before LoadScans runs.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Internal;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class LoadScanViewModel
    {
        public ScanInfo[] ScanInfos { get; set; }
        public int ParentObjectId { get; set; }
        public Guid StoreDirectoryId { get; set; }
        public bool CreateNewComputers { get; set; }

        internal void LoadScanInfos(ITemporaryDocumentsStore temporaryDocumentsStore, IObjectRepository objectRepository)
        {
            var files = temporaryDocumentsStore.GetFiles(StoreDirectoryId);
            var list = new List<ScanInfo>();

            foreach (StreamedDocument file in files.Values)
            {
                // A fresh stream is taken from the stored document here, and LoadScans takes
                // another one when it imports the same file.
                var scanInfo = AssetLib.LoadScanInfo(file.GetStream());
                scanInfo.FileName = file.sDocument;

                // Only files read with OK status start with Load set.
                if (scanInfo.Status == ScanInfo.LoadStatus.OK)
                {
                    scanInfo.Load = true;
                }

                var computerInfo = AssetLib.GetComputerInfoByScanInfo(scanInfo);
                // A scan that matches no computer leaves ComputerNodeId null.
                scanInfo.ComputerNodeId = computerInfo?.PcNodeId;
                
                list.Add(scanInfo);
            }

            ScanInfos = list.ToArray();
        }

        internal void LoadScans(ITemporaryDocumentsStore temporaryDocumentsStore)
        {
            var files = temporaryDocumentsStore.GetFiles(StoreDirectoryId);

            // One token source is shared by every LoadDetection call, and it is not cancelled
            // anywhere in this method.
            var source = new CancellationTokenSource();

            foreach (StreamedDocument file in files.Values)
            {
                // Files are matched to ScanInfos by FileName. A file with no matching entry is
                // skipped, and so is one already marked ScanExist.
                var scanInfo = ScanInfos.Where(x => x.FileName == file.sDocument).FirstOrDefault();

                if (scanInfo == null || scanInfo.Status == ScanInfo.LoadStatus.ScanExist)
                {
                    continue;
                }

                // Every file gets the same settings: immediate evaluation, ParentObjectId as the
                // parent node, and CreateNewComputers passed through.
                var scanLoadSettings = new ScanLoadSettings
                {
                    CreateNewComputer = CreateNewComputers,
                    EvaluateImmediatelly = true,
                    ParentNodeId = ParentObjectId
                };

                var stream = file.GetStream();
                var detectionInfo = AssetLib.LoadDetection(stream, PersonPrincipal.CurrentPersonId, scanLoadSettings, source.Token, false);

                // Maps the import result onto the status shown to the user; LatestScanExist and
                // NewerScanExist both become ScanExist. OK, and any result not listed, leaves the
                // status from LoadScanInfos unchanged.
                switch (detectionInfo.Status)
                {
                    case LoadDetectionStatus.Warning:
                        {
                            scanInfo.Status = ScanInfo.LoadStatus.Warning;
                        }
                        break;
                    case LoadDetectionStatus.LatestScanExist:
                    case LoadDetectionStatus.NewerScanExist:
                        {
                            scanInfo.Status = ScanInfo.LoadStatus.ScanExist;
                        }
                        break;
                    case LoadDetectionStatus.InvalidParentNode:
                        {
                            scanInfo.Status = ScanInfo.LoadStatus.TargetNotExist;
                        }
                        break;
                    case LoadDetectionStatus.MultipleMatched:
                        {
                            scanInfo.Status = ScanInfo.LoadStatus.MultipleTarget;
                        }
                        break;
                    case LoadDetectionStatus.DataIsCorrupted:
                        {
                            scanInfo.Status = ScanInfo.LoadStatus.Corrupted;
                        }
                        break;
                    case LoadDetectionStatus.LicenseNameConflict:
                        {
                            scanInfo.Status = ScanInfo.LoadStatus.LicenseNameConflict;
                        }
                        break;
                    case LoadDetectionStatus.Error:
                        {
                            scanInfo.Status = ScanInfo.LoadStatus.Error;
                        }
                        break;
                    case LoadDetectionStatus.OK:
                    default:
                        break;
                }
            }
        }
    }
}
