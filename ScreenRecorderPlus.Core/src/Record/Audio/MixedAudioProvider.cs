/*
 * Runs several audio capture providers as one and, once they stop, merges the WAV files they left
 * into a single track. Start and Stop pass through to each provider in array order. Stop awaits
 * every provider and then runs the merge on a thread-pool task. The merge waits until every
 * provider reports CaptureComplete. It then mixes the speaker and microphone files found under the
 * current save path and file name at the configured volumes, writes the result as CurrentFileName
 * plus ".wav", and deletes the source files it read.
 */
using AForge.Video;
using NAudio.Wave;
using ScreenRecorderPlus.Core.Configs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.Core.Record.Audio
{
    class MixedAudioProvider : IAudioProvider
    {
        IAudioProvider[] _audioProviders { get; set; }
        /// <summary>
        /// 捕获完成标志
        /// </summary>
        public bool CaptureComplete { get; set; }

        public MixedAudioProvider(params IAudioProvider[] audioProviders)
        {
            _audioProviders = audioProviders;
        }
        public void Dispose()
        {
            foreach (var item in _audioProviders)
            {
                item.Dispose();
            }
            // Clearing the shared mix format makes the next WasapiCaptureProvider fall back to a
            // default WaveFormat.
            RecordingConfig.MixFormat = null;
        }

        public void Start()
        {
            foreach (var item in _audioProviders)
            {
                item.Start();
            }
        }

        public async Task Stop()
        {
            foreach (var item in _audioProviders)
            {
                // Providers are stopped one after another, and each is awaited before the next.
                await item.Stop();
            }
            //合并声音

            await Task.Run(SyntheticAudio);
        }
        private void SyntheticAudio()
        {
            string speakerPath = Path.Combine(RecordingConfig.CurrentSavePath, RecordingConfig.CurrentFileName + "Speaker.wav");
            string micPath = Path.Combine(RecordingConfig.CurrentSavePath, RecordingConfig.CurrentFileName + "Mic.wav");
            string targetPath = Path.Combine(RecordingConfig.CurrentSavePath, RecordingConfig.CurrentFileName + ".wav");
            // Spins without sleeping until every provider's CaptureComplete is true; with an empty
            // provider array the count is zero and the loop is skipped.
            while (_audioProviders.Count(x => x.CaptureComplete == false) > 0)
            {
                //等待项收集完毕
            }
            // Both tracks are mixed whenever both files exist, so neither replaces the other; the
            // source files are deleted after the mix is written.
            if (File.Exists(speakerPath) && File.Exists(micPath))
            {
                using (AudioFileReader speakerReader = new AudioFileReader(speakerPath))
                {
                    using (AudioFileReader micReader = new AudioFileReader(micPath))
                    {
                        // Volume scales each reader's samples before the two are summed; for
                        // example, SpeakerVoice 0.8 and MicphoneVoice 0.5 give the speaker 0.8x
                        // and the microphone 0.5x amplitude.
                        speakerReader.Volume = (float)RecordingConfig.SpeakerVoice;
                        micReader.Volume = (float)RecordingConfig.MicphoneVoice;
                        IWaveProvider mixedProvider = new MixingWaveProvider32(new List<IWaveProvider>()
                        {
                            speakerReader.ToWaveProvider(),
                            micReader.ToWaveProvider(),
                        }).ToSampleProvider().ToWaveProvider();
                        WaveFileWriter.CreateWaveFile(targetPath, mixedProvider);
                    }
                }
                // Deletion comes after both using blocks, so the readers have released their files
                // first.
                File.Delete(speakerPath);
                File.Delete(micPath);
            }
            else if (File.Exists(speakerPath))
            {
                using (AudioFileReader speakerReader = new AudioFileReader(speakerPath))
                {
                    // The speaker alone gets three times the configured volume; for example,
                    // SpeakerVoice 0.5 gives a reader volume of 1.5.
                    speakerReader.Volume = (float)RecordingConfig.SpeakerVoice * 3;
                    IWaveProvider mixedProvider = new MixingWaveProvider32(new List<IWaveProvider>()
                        {
                            speakerReader.ToWaveProvider(),
                        }).ToSampleProvider().ToWaveProvider();
                    WaveFileWriter.CreateWaveFile(targetPath, mixedProvider);
                }
                File.Delete(speakerPath);
                // Both files present are mixed above, so no microphone file is met here and the
                // speaker output is not replaced.
                if (File.Exists(micPath))
                {
                    MixSingleMic(micPath, targetPath);
                }
            }
            else if (File.Exists(micPath))
            {
                MixSingleMic(micPath, targetPath);
            }
        }
        /// <summary>
        /// Used when only a microphone file exists: it writes that file at MicphoneVoice volume to
        /// the target path and then deletes the source.
        /// </summary>
        private void MixSingleMic(string micPath, string targetPath)
        {
            using (AudioFileReader micReader = new AudioFileReader(micPath))
            {
                micReader.Volume = (float)RecordingConfig.MicphoneVoice;
                IWaveProvider mixedProvider = new MixingWaveProvider32(new List<IWaveProvider>()
                    {
                        micReader.ToWaveProvider(),
                    }).ToSampleProvider().ToWaveProvider();
                WaveFileWriter.CreateWaveFile(targetPath, mixedProvider);
            }
            File.Delete(micPath);
        }
    }
}
