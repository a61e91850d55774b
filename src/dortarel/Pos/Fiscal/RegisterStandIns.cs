// Stand-ins for the fiscal register drivers that CashReg.initCashReg picks by setting. Each drives
// a device (a fiscal cash register) whose protocol is not part of this program, so each one
// behaves as the program's own DummyCashReg: it logs what it would send and answers as a device
// that worked. They run only when their setting names them.
using lordetra.Data;
using lordetra.Model;

namespace dortarel.Pos.Fiscal.vera
{
    public class VeraCashRegNew : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.ingenico
{
    public class IngenicoCashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.verifone
{
    public class VerifoneCashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.beko
{
    public class BekoCashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.profilo
{
    public class ProfiloCashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.huginT300
{
    public class HuginT300CashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.inpos
{
    public class InposCashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.Pavo507
{
    public class Pavo507CashReg : DummyCashReg { }
}
