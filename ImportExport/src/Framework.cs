// The portal's framework namespaces the SAP pages import (no type of them is used by these pages).
namespace time.track.framework.DAO.Common
{
}
