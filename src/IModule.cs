// A feature module: JalrobexApp sets it up over all data nodes, registers and activates it; BaseApplication.GetModule finds it.
using System.Collections;
using System.Collections.Generic;

public interface IModule
{
    IEnumerator Setup(List<DataNode> pNodes);

    void Activate();

    void UpdateLanguage();
}
