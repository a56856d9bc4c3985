/*
 * Turns an HLSL source file into compiled shader entry points and binds resources to them by their
 * declared names. BuildAsync reads the source, decrypting it when the path contains ".encrypted",
 * and scans it with regular expressions for register declarations and for entry names that start
 * with a stage prefix. For each entry it either loads bytecode from an encrypted cache file in the
 * local folder, which is valid only while its stored SHA-512 prefix matches the source, or
 * compiles the entry and rewrites that cache file. Once any entry has bytecode, the shader
 * registers itself with its device. On a file change, Clean, BuildAsync and ShaderChanged run in
 * that order; the Set methods look up slots in the maps that the last build filled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Vortice.D3DCompiler;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using static Dental.Utils.Conversions;
using System.Runtime.InteropServices;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;

#nullable enable

namespace Dental.VisLibPP.DirectX
{
    /// <summary>
    /// Holds the compiled entry points, the name-to-slot maps and the context they are bound
    /// through; the public setters depend on a finished BuildAsync.
    /// </summary>
    public class DX_Shader_Base : SynchronizedBase
    {
        public readonly Dental.Utils.Graphics.ID3DApp Target;
        public event EventHandler? ShaderChanged;
        /// <summary>
        /// Raises ShaderChanged before asking the target to redraw, so that subscribers can swap
        /// state before the next frame.
        /// </summary>
        protected void OnShaderChanged()
        {
            ShaderChanged?.Invoke(this, EventArgs.Empty);
            this.Target?.RequestUpdate();
        }

        /// <summary>
        /// An async void adapter with the storage query event signature; it only forwards to
        /// Query_ContentsChangedAsync, which handles its own failures.
        /// </summary>
        private async void Query_ContentsChangedNoWait(Windows.Storage.Search.IStorageQueryResultBase sender, object args)
        {
            await Query_ContentsChangedAsync();
        }

        /// <summary>
        /// Rebuilds the shader when the source file's timestamp differs from the one recorded at
        /// the last build.
        /// </summary>
        private async Task Query_ContentsChangedAsync()
        {
            DateTimeOffset timeStamp;
            try
            {
                timeStamp = (await LTSFile.GetFileFromPathAsync(_fullPath))!.UtcDateTime;
            }
            catch (Exception)
            {
                // The file can be briefly absent or locked while an editor saves it; the change
                // event that follows the save rebuilds the shader.
                return;
            }

            // On the first call _fileDateTime is null and a rebuild always happens; after that,
            // repeated notifications with the same timestamp are ignored.
            if (_fileDateTime.HasValue && timeStamp == _fileDateTime.GetValueOrDefault())
                return;
            _fileDateTime = timeStamp;

            // A null Target gives a null resource here, which using accepts; rendering is
            // suspended only when a target exists.
            using (this.Target?.GetSuspendedRenderingRegion()) // Query_ContentsChangedAsync is implicitly multithreaded
            {
                try
                {
                    // Clean has to run first: it disposes the old entry points and clears the slot
                    // maps so that BuildAsync refills them from scratch.
                    this.Clean();
                    await BuildAsync();
                    OnShaderChanged();
                }
                catch (Exception exception)
                {
                    // A failed rebuild is not recoverable here; the error is logged and the
                    // process is ended.
                    RunningLog.Instance.WriteLine("{0} *** Imminent failure because of:\r\n{1}", nameof(DX_Shader_Base), exception);
                    Environment.FailFast("DX_Shader_Base requires app failure");
                }
            }
        }

        /// <summary>
        /// Runs under the object lock; the boolean ready becomes true once any entry point gets
        /// bytecode, from the cache or from the compiler, even if others fail.
        /// </summary>
        private async Task BuildAsync()
        {
            bool ready = false;
            using (new AccessLocker(this))
            {
                using var busyRegion = new Dental.Utils.BusyMessage.RegionByResource("Shader_Compilation", false);
                var folder = await DataStorage.LocalFolder.GetLTSAsync();
                // Each build with deferred contexts creates a new one; Clean disposes it, but
                // never the device's immediate context.
                Context = _useDeferredContext ? Device.GenerateDeferredContext() : Device.IC;

                var file_ext = _fullPath.Substring(_fullPath.LastIndexOf(".", StringComparison.Ordinal));
                var path = _fullPath.Substring(0, _fullPath.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                // The text after the last backslash, lowercased; "C:\Shaders\Blur.hlsl" gives
                // "blur.hlsl", and a path without a backslash gives the whole path, since -1 + 1
                // is 0.
                ShortName = _fullPath.Substring(_fullPath.LastIndexOf("\\", StringComparison.Ordinal)
                                                + 1).ToLower();

                // get the date of (this) shader source file
                LTSFile targetFile = await LTSFile.GetFileFromPathAsync(_fullPath);
                // Records the timestamp so that a later change event carrying the same time skips
                // the rebuild.
                _fileDateTime = targetFile.UtcDateTime;

                _event = null;
                _query = null;

                // The body runs once: a read failure is rethrown and leaves the loop, while a
                // later failure is swallowed by the filtered catch with loaded already true.
                bool loaded = false;
                while (!loaded)
                {
                    try
                    {
                        string shaderCode;
                        try // Load the actual shader code
                        {
                            LTSFile shaderFile = await LTSFile.GetFileFromPathAsync(_fullPath);
                            shaderCode = await DataStorage.ReadTextFileAsync(shaderFile);
                            loaded = true;
                        }
                        catch (Exception exc)
                        {
                            RunningLog.Instance.WriteLine("DX_Shader_Base :: Exception at shader '{1}' reading\r\n{0}", exc, _fullPath);
                            throw;
                        }

                        // We do shade the decrypting step from general input, because the Cache might work directly 
                        // with the encrypted input
                        if (_fullPath.Contains(".encrypted", StringComparison.InvariantCultureIgnoreCase))
                            shaderCode = SymmetricEncryption.Instance.DecryptString(shaderCode) ?? string.Empty;

                        if (loaded)
                        {   // gather slots mapping
                            // Each call clears its map and fills it from the register letter: b
                            // for constant buffers, t for resource views, c, s for samplers, u for
                            // unordered access views.
                            DetectSlotsMapping(shaderCode, "b", _slots_CBV);
                            DetectSlotsMapping(shaderCode, "t", _slots_SRV);
                            DetectSlotsMapping(shaderCode, "c", _slots_Counter);
                            DetectSlotsMapping(shaderCode, "s", _slots_Sampler);
                            DetectSlotsMapping(shaderCode, "u", _slots_UAV);

                            // compile the shader bytecode
                            _shaders.Clear();
                            // Entries are collected stage by stage in the order VS, HS, DS, GS,
                            // PS, CS, and the cache and compile loop below follows that order.
                            CollectEntrypoints(shaderCode, VertexShaderType, _shaders);
                            CollectEntrypoints(shaderCode, HullShaderType, _shaders);
                            CollectEntrypoints(shaderCode, DomainShaderType, _shaders);
                            CollectEntrypoints(shaderCode, GeometryShaderType, _shaders);
                            CollectEntrypoints(shaderCode, PixelShaderType, _shaders);
                            CollectEntrypoints(shaderCode, ComputeShaderType, _shaders);

                            RunningLog.Instance.WriteLineIgnore(_fullPath);

                            bool log_this_builds = false;
                            foreach (DX_Shader_Entrypoint target in _shaders)
                            {
                                string file_stem = _fullPath.Substring(_fullPath.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                                // The cache name keeps the file's original case, e.g.
                                // "Blur.hlsl.PS_Main.bin".
                                string cache_filename = $"{file_stem}.{target.Entrypoint}.bin";
                                string cache_filename_asm = $"{file_stem}.{target.Entrypoint}.asm";

                                // Only the main source text, after decryption, is hashed; the hex
                                // form of a 64-byte SHA-512 digest is 128 characters, and that
                                // length is the prefix size of every cache file.
                                HashAlgorithmProvider sha_algo = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha512);
                                var code_buffer = CryptographicBuffer.ConvertStringToBinary(shaderCode, BinaryStringEncoding.Utf8);
                                var hash_buffer = sha_algo.HashData(code_buffer);
                                string hash_s = CryptographicBuffer.EncodeToHexString(hash_buffer);
                                int hash_s_len = hash_s.Length;
                                // A missing cache file means a compile; a present one still has to
                                // pass the hash check.
                                bool build_required = !await DataStorage.IsFilePresent(folder, cache_filename);
                                if (!build_required)
                                {   // try Cache
                                    // Read bytecode from Cache
                                    LTSFile cache_file = await folder.GetFileAsync(cache_filename);
                                    var bytecode_encrypted = await DataStorage.ReadBinaryFileAsync(cache_file);
                                    // extract the hash part and check for up-to-date
                                    byte[] hash_b = new byte[hash_s_len];
                                    // A cache file shorter than the hash length leaves the rest
                                    // of hash_b zero, so it counts as out-of-date and is rebuilt.
                                    Array.Copy(bytecode_encrypted, 0, hash_b, 0, Math.Min(hash_s_len, bytecode_encrypted.Length));
                                    // The stored prefix is ASCII hex, so it can be compared
                                    // directly with the freshly computed string.
                                    string hash_s_b = ASCIIEncoding.ASCII.GetString(hash_b);
                                    if (hash_s_b != hash_s)
                                    {
                                        RunningLog.Instance.WriteLineIgnore("DX_Shader_Base :: Built shader '{0}' of shader '{1}' is out-of-date", cache_filename, _fullPath);
                                        build_required = true;
                                    }
                                }

                                // The file is read a second time and the bytes after the hash
                                // prefix are decrypted into a new blob; any failure on this path
                                // falls back to compiling.
                                if (!build_required)
                                {
                                    RunningLog.Instance.WriteLineIgnore("DX_Shader_Base :: Loading built shader '{0}' of shader '{1}'", cache_filename, _fullPath);
                                    try
                                    {   // Read bytecode from Cache
                                        LTSFile cache_file = await folder.GetFileAsync(cache_filename);
                                        var bytecode_encrypted = await DataStorage.ReadBinaryFileAsync(cache_file);
                                        // extract the rest and encode it
                                        int cache_rest_len = bytecode_encrypted.Length - hash_s_len;
                                        byte[] cache_rest = new byte[cache_rest_len];
                                        Array.Copy(bytecode_encrypted, hash_s_len, cache_rest, 0, cache_rest_len);
                                        var bytecode = SymmetricEncryption.Instance.Decrypt(cache_rest);
                                        var blob = Compiler.CreateBlob((nuint)bytecode.Length);
                                        Marshal.Copy(bytecode, 0, blob.BufferPointer, bytecode.Length);
                                        target.Bytecode = blob;
                                        ready = true;
                                    }
                                    catch (Exception exc)
                                    {
                                        RunningLog.Instance.WriteLine("DX_Shader_Base :: Rebuilding shader '{1}' because of\r\n{0}", exc, _fullPath);
                                        build_required = true;
                                    }
                                }

                                if (build_required)
                                {   // build and save
                                    RunningLog.Instance.WriteLineIgnore("{1} :: Building shader '{0}'", _fullPath, nameof(DX_Shader_Base));
                                    // Compile HLSL to shader
                                    Blob? result = null, errors = null;
                                    try
                                    {
                                        // Maximum optimisation together with strict IEEE floating
                                        // point; changing these flags does not alter the source
                                        // hash, so cached bytecode stays in use.
                                        const ShaderFlags FLAGS = ShaderFlags.OptimizationLevel3 | ShaderFlags.IeeeStrictness;
                                        // Includes are resolved relative to the folder of the
                                        // source file.
                                        HLSLFileIncludeHandler include_handler = new HLSLFileIncludeHandler(Legacy.GetDirectoryName(_fullPath));
                                        var compile_result = Compiler.Compile(shaderCode, _defines, include_handler, target.Entrypoint, _fullPath, target.Profile, FLAGS, out result, out errors);
                                        // Compiler messages are stripped of the app package path
                                        // prefix and given CRLF line ends; anything of two
                                        // characters or less is treated as no message.
                                        var error_message = errors?.AsString();
                                        if (string.IsNullOrEmpty(error_message)) error_message = string.Empty;
                                        error_message = error_message.Replace(@"bin\Debug\Brivaza.BDCreator\AppX\Dental.", string.Empty);
                                        error_message = error_message.Replace(@"bin\Release\Brivaza.BDCreator\AppX\Dental.", string.Empty);
                                        error_message = error_message.Replace("\n", "\r\n");
                                        if (error_message.Length <= 2) error_message = string.Empty;
                                        if (log_this_builds && !string.IsNullOrEmpty(error_message))
                                        {
                                            RunningLog.Instance.WriteLine("DX_Shader_Base :: Building log of '{1}'\r\n{0}", error_message, $"{_fullPath}::{target.Entrypoint}");
                                        }
                                        // Bytecode is taken only from a successful compile; on
                                        // failure the entry keeps no bytecode and is not saved.
                                        if (compile_result.Success)
                                        {
                                            try
                                            {
                                                string disassembled_s = Compiler.Disassemble(result.BufferPointer, result.BufferSize, DisasmFlags.EnableInstructionNumbering, string.Empty).AsString().Replace("\n", "\r\n");
                                                if (disassembled_s != null)
                                                {   // determine highest used register
                                                    // Takes the highest N in " rN" temporaries; the
                                                    // appended -1 makes a shader without temporaries
                                                    // report 0 registers, and " r0" with " r7" reports
                                                    // 8.
                                                    int max_reg = Regex.Matches(disassembled_s, @" r([0-9]+)").Select(m => m.Groups[1].ToString().AsInt()!.GetValueOrDefault()).Concat(new[] { -1 }).Max();
                                                    if (log_this_builds)
                                                    {
                                                        RunningLog.Instance.WriteLine("DX_Shader_Base :: '{1}' uses {0} out of 16 registers", max_reg + 1, $"{_fullPath}::{target.Entrypoint}");
                                                    }
                                                }
                                                if (result != null)
                                                {
                                                    target.Bytecode = result;
                                                    ready = true;
                                                }
                                            }
                                            catch (Exception exc)
                                            {
                                                RunningLog.Instance.WriteLine("DX_Shader_Base :: Build failure log of '{1}'\r\n{0}", exc.ToString().Replace("\n", "\r\n"), $"{_fullPath}::{target.Entrypoint}");
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        RunningLog.Instance.WriteLine("DX_Shader_Base :: Build failure log of '{1}'\r\n{0}", exc.ToString().Replace("\n", "\r\n"), $"{_fullPath}::{target.Entrypoint}");
                                    }
                                    // Reached only when a compile was required; bytecode loaded
                                    // from the cache is not written back.
                                    if (target.Bytecode != null)
                                    {   // shader with bytecode
                                        Blob blob = target.Bytecode!;
                                        byte[] bytecode_encrypted = SymmetricEncryption.Instance.Encrypt(blob.AsBytes());
                                        RunningLog.Instance.WriteLineIgnore("{1} :: Saving built shader '{0}'", _fullPath, nameof(DX_Shader_Base));
                                        try
                                        {
                                            var cache_file = await folder.CreateFileAsync(cache_filename, CreationCollisionOption.ReplaceExisting);
                                            var bytecode_len = bytecode_encrypted.Length;
                                            // Cache layout: the ASCII hash followed by the
                                            // encrypted bytecode, the same layout that the hash
                                            // check and the cache load read back.
                                            byte[] hash_i_b = new byte[hash_s_len + bytecode_len];
                                            Array.Copy(ASCIIEncoding.ASCII.GetBytes(hash_s), 0, hash_i_b, 0, hash_s_len); // prepend hash
                                            Array.Copy(bytecode_encrypted, 0, hash_i_b, hash_s_len, bytecode_len);
                                            await DataStorage.WriteFileAsync(cache_file, hash_i_b);
                                        }
                                        catch (Exception exc)
                                        {
                                            RunningLog.Instance.WriteLine("DX_Shader_Base :: Exception at built shader '{1}' saving\r\n{0}", exc, _fullPath);
                                        }
                                        bytecode_encrypted = null!;
                                        log_this_builds = false;
                                        cache_filename = null!;
                                        cache_filename_asm = null!;
                                    }
                                }
                            }
                        }

                        shaderCode = null!;
                    }
                    catch (Exception) when (loaded) // a read failure is rethrown to the caller
                    {
                    }
                }

                folder = null!;
            }

            // Ready is set outside the lock; the device registration only happens once at least
            // one entry has bytecode.
            Ready = ready;
            if (ready)
            {
                Context.Device!.AddShader(this);
            }
        }

        /// <summary>
        /// Variable name to register index, per register letter; cleared and refilled on every
        /// build.
        /// </summary>
        private readonly Dictionary<string, int> _slots_CBV = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _slots_SRV = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _slots_Counter = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _slots_Sampler = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _slots_UAV = new Dictionary<string, int>();
        /// <summary>
        /// One entry per matched entry name; disposed and rebuilt by Clean and BuildAsync.
        /// </summary>
        protected readonly List<DX_Shader_Entrypoint> _shaders = new List<DX_Shader_Entrypoint>();
        private readonly string _fullPath;
        protected readonly InputLayoutManager Layouts;
        protected readonly DX_Device Device;
        protected DX_Context Context;
        /// <summary>
        /// The last seen source timestamp; null after Clean, so the next change event always
        /// rebuilds.
        /// </summary>
        private DateTimeOffset? _fileDateTime;
        private Windows.Storage.Search.StorageFileQueryResult? _query;
        private IOWatcherEvent? _event;
        /// <summary>
        /// Stage prefixes: an entry named "PS_Main" is collected as a pixel shader entry.
        /// </summary>
        public const string VertexShaderType = "VS";
        public const string HullShaderType = "HS";
        public const string DomainShaderType = "DS";
        public const string GeometryShaderType = "GS";
        public const string PixelShaderType = "PS";
        public const string ComputeShaderType = "CS";
        private readonly bool _useDeferredContext;
        private readonly Vortice.Direct3D.ShaderMacro[]? _defines;
        /// <summary>
        /// Passed to the context when binding UAVs.
        /// </summary>
        protected bool IsComputeShader = false;

        /// <summary>
        /// The pattern has no word boundary and ignores context, so every occurrence counts,
        /// including ones in comments, in calls, or inside longer names such as "MyVS_x"; a name
        /// that appears twice produces two entries.
        /// </summary>
        private void CollectEntrypoints(string code, string type, List<DX_Shader_Entrypoint> mapping)
        {
            foreach (Match match in Regex.Matches(code, $"({type}_[_a-zA-Z0-9]+)"))
            {
                string cand_entrypoint = match.Groups[1].Value;
                mapping.Add(new DX_Shader_Entrypoint(Device, cand_entrypoint));
            }
        }

        /// <summary>
        /// Disposes every entry point before emptying the list, so no entry outlives its removal.
        /// </summary>
        private void DisposeEntrypoints(List<DX_Shader_Entrypoint> mapping)
        {
            foreach (DX_Shader_Entrypoint target in mapping)
            {
                target.Dispose();
            }

            mapping.Clear();
        }

        private void DetectSlotsMapping(string code, string semantic, Dictionary<string, int> mapping)
        {
            mapping.Clear();
            // Matches declarations such as "gTex : register(t3)" and maps the name to 3. A name
            // declared twice with the same register letter keeps the last register.
            foreach (Match match in Regex.Matches(code, $@"([_A-Za-z][_A-Za-z0-9]*)\s*:\s*register\s*\(\s*{semantic}([0-9]+)\s*\)"))
            {
                mapping[match.Groups[1].Value] = match.Groups[2].ToString().AsInt()!.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Only stores settings and roots the path; nothing is read or compiled until InitAsync is
        /// awaited.
        /// </summary>
        protected DX_Shader_Base(Dental.Utils.Graphics.ID3DApp target, DX_Device device, bool useDeferredContext, string fullPath,
                                Vortice.Direct3D.ShaderMacro[]? defines = null)
        {
            Mute = true;

            Target = target;
            Device = device;
            _useDeferredContext = useDeferredContext;
            _defines = defines;
            Layouts = new InputLayoutManager();
            Logging = false;
            Ready = false;

            fullPath = Legacy.PrependIfNotRooted(fullPath);
            _fullPath = fullPath;
        }

        /// <summary>
        /// Performs the first build; until it finishes, Ready is false and the slot maps are empty.
        /// </summary>
        public Task InitAsync()
        {
            return BuildAsync();
        }

        ~DX_Shader_Base()
        {
            Dispose();
        }

        /// <summary>
        /// The shader is removed from the device before Clean disposes a deferred context, and it
        /// is marked invalid last.
        /// </summary>
        protected override void DisposeResources()
        {
            Context?.Device?.RemoveShader(this);
            Clean();
            base.DisposeResources();
            Invalidate();
        }

        protected bool Logging { get; }

        public string ShortName { get; private set; }

        /// <summary>
        /// Exposes the context currently in use; after Clean disposes a deferred context, this is
        /// null until the next build.
        /// </summary>
        public DX_Context ExtContext => Context;

        public bool Ready { get; private set; }

        private bool _invalid;
        public bool Invalid => _invalid;

        /// <summary>
        /// Ready is cleared before the lock is taken, so that other threads stop treating the
        /// shader as usable as early as possible.
        /// </summary>
        private void Clean()
        {
            Ready = false;
            using (new AccessLocker(this))
            {
                Layouts.Clean();

                if (null != _query)
                {
                    _query.ContentsChanged -= Query_ContentsChangedNoWait;
                    _query = null;
                }

                // Interlocked.Exchange hands the event to just one caller; its remote
                // unregistration runs on the thread pool without being awaited.
                IOWatcherEvent? evt = Interlocked.Exchange(ref _event, null);
                if (evt != null)
                {
                    Task.Run(() => { return IOWatchersState.Instance.RemoveIOWatchRPCAsync(evt); });
                    evt.ContentsChangedAsync.Remove(Query_ContentsChangedAsync);
                }

                _fileDateTime = null;
                _slots_SRV.Clear();
                _slots_Sampler.Clear();
                _slots_UAV.Clear();
                _slots_CBV.Clear();
                _slots_Counter.Clear();
                DisposeEntrypoints(_shaders);

                // Only deferred contexts are disposed here; the immediate context is left alone.
                if (Context != null && Context.IsDeferred)
                {
                    Context.Dispose();
                    Context = null!;
                }
            }
        }

        /// <summary>
        /// Forwards to the context; once a deferred context has been disposed this has no context
        /// to call until the next build.
        /// </summary>
        public void Sync(bool syncDevice = true) //   Assure, that the last targeted resources are no longer in use
        {
            Context.Sync(syncDevice);
        }

        /// <summary>
        /// An unknown name is passed to the context as slot -1, and the same lookup rule holds in
        /// the other setters.
        /// </summary>
        public void SetSRV(string name, ID3D11ShaderResourceView srv)
        {
            this.Context.SetSRV(srv, _slots_SRV.ContainsKey(name) ? _slots_SRV[name] : -1);
        }
        public void SetUAV(string name, ID3D11UnorderedAccessView uav = null)
        {
            this.Context.SetUAV(uav, _slots_UAV.ContainsKey(name) ? _slots_UAV[name] : -1, IsComputeShader);
        }

        public void SetSampler(string name, ID3D11SamplerState sampler)
        {
            this.Context.SetSampler(sampler, _slots_Sampler.ContainsKey(name) ? _slots_Sampler[name] : -1);
        }

        public void SetConstantBuffer(string name, ID3D11Buffer buffer)
        {
            this.Context.SetConstantBuffer(buffer, _slots_CBV.ContainsKey(name) ? _slots_CBV[name] : -1);
        }

        /// <summary>
        /// A one-way flag; nothing shown here clears it again.
        /// </summary>
        public void Invalidate()
        {
            _invalid = true;
        }
    }
}
