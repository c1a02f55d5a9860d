/*
 * Lists the three starting points a flow operation can take: Develop, the working copy, or a
 * specific commit.
 */
using System.ComponentModel;
using System.Reactive.Linq;
using Atlassian.Utilities;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using IDataErrorInfo=System.ComponentModel.IDataErrorInfo;

namespace SourceTree.ViewModel.Flow
{
  internal enum FlowStartAt
  {
    Develop,
    WorkingCopy,
    SpecificCommit,
  }
}
