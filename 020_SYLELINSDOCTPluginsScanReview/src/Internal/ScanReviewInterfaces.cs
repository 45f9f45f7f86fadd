/*
 * Declares the contracts the scan review plugin uses between its image view, its background image
 * processing and its volume data. Completion of processing is reported through
 * ImageProcessingCompletedEventArgs, which carries a status, an exception and an algorithm
 * version, and through the matching delegate. ScanVolumeAdapter exposes a flat byte array as a
 * volume of frames. It does so by passing the array and its dimensions to the static
 * ScanProcessing.ScanVolume routines for whole frames, subsampled frames and fast or slow B-scan
 * slices.
 */
using System;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.SDOCT.Plugins.ScanReview.Internal
{   
    public enum ImageProcessingResult
    {
        /// <summary>
        /// None is the zero value, so it is what an unassigned field of this type holds.
        /// </summary>
        None,
        Success,
        Canceled,
        CancelTimedOut,
        Failed
    }

    public class ImageProcessingCompletedEventArgs : EventArgs
    {
        public ImageProcessingCompletedEventArgs(ImageProcessingResult status, Exception exception, int algorithmVersion)
        {
            Status = status;
            Exception = exception;
            AlgorithmVersion = algorithmVersion;
        }

        public int AlgorithmVersion { get; private set; }

        public ImageProcessingResult Status { get; private set; }

        public Exception Exception { get; private set; }
    }

    public delegate void ImageProcessingCompletedFx(object sender, ImageProcessingCompletedEventArgs e);
    
    internal interface IImageViewController
    {
        void Update();

        void UpdateEnhancedImages();
        
        void SnapToFoveaLocation(int horizontalSlider, int verticalSlider);

        void IncrementSlice(bool forward);

        void UpdateAspectRatio(double width, double height);
    }

    public interface IScanVolume
    {
        int FrameHeight { get; }

        int FrameWidth { get; }

        FrameData GetFastBScan(int horizontalSlice, byte[] bScan);

        FrameData GetFrameData(int frame);

        FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight);

        FrameData GetSlowBScan(int verticalSlice, byte[] bScan);

        int NumberOfFrames { get; }
    }

    public class ScanVolumeAdapter : IScanVolume
    {
        /// <summary>
        /// The array is kept by reference, so later changes to it show through every accessor. Its
        /// length is not checked against width x height x frames.
        /// </summary>
        public ScanVolumeAdapter(int width, int height, int numberOfFrames, byte[] pixelData)
        {
            FrameWidth = width;
            FrameHeight = height;
            NumberOfFrames = numberOfFrames;
            PixelData = pixelData;
        }

        public int FrameHeight { get; private set; }

        public int FrameWidth { get; private set; }

        public byte[] PixelData { get; private set; }

        /// <summary>
        /// Fast and slow slices take a caller-supplied buffer along with the slice index.
        /// </summary>
        public FrameData GetFastBScan(int horizontalSlice, byte[] bScan)
        {
            return ScanProcessing.ScanVolume.GetFastBScan(horizontalSlice, bScan, PixelData, NumberOfFrames, FrameHeight, FrameWidth);
        }

        public FrameData GetFrameData(int frame)
        {
            return ScanProcessing.ScanVolume.GetFrameData(frame, PixelData, FrameWidth, FrameHeight);
        }

        public FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight)
        {
            return ScanProcessing.ScanVolume.GetFrameDataSubSampled(frame, PixelData, FrameWidth, FrameHeight, newWidth, newHeight);
        }

        public FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
        {
            return ScanProcessing.ScanVolume.GetSlowBScan(verticalSlice, bScan, PixelData, NumberOfFrames, FrameHeight, FrameWidth);
        }

        public int NumberOfFrames { get; private set; }
    }

}
