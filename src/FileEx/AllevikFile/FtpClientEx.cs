using Allevik.FrameWorkCore.Log;
using Renci.SshNet;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
}
