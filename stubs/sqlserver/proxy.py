#!/usr/bin/env python3
"""SQL Server's stand-in for this project (PostgreSQL + rewrites); not part of the product.

A PostgreSQL wire-protocol proxy: the service's ODBC driver (psqlODBC, UseServerSidePrepare=0) connects
here; each T-SQL statement is rewritten to PostgreSQL on the way in, and column names get their letter
case back on the way out (PostgreSQL folds them to lower case; the service reads rows by name).

  python3 proxy.py [--log FILE] [PORT]  listen on 127.0.0.1:PORT (default $TSQL_PROXY_PORT or 1433) and
                                        forward to $PGHOST:$PGPORT (default 127.0.0.1:5432); with --log
                                        (or $TSQL_PROXY_LOG) log each statement as received and as
                                        rewritten, and each error PostgreSQL answers
  python3 proxy.py --translate FILE     print FILE's T-SQL as PostgreSQL (batches split at GO lines), e.g.
                                        to load db/wms.sql with psql
Column names are restored as the query spells them, else as db/wms.sql or a CREATE TABLE seen spells them.
"""
import os, re, socket, struct, sys, threading

HERE = os.path.dirname(os.path.abspath(__file__))
SCHEMA_FILES = [os.path.join(HERE, '..', '..', 'db', 'wms.sql'), os.path.join(HERE, 'compat.sql')]
LOG = os.environ.get('TSQL_PROXY_LOG')  # set by --log too
LOG_LOCK = threading.Lock()

# ---------------------------------------------------------------- tokens
TOKEN_RE = re.compile(r"""
 (?P<ws>\s+|--[^\n]*|/\*.*?\*/)
|(?P<str>[Nn]?'(?:[^']|'')*'|\$(?P<tag>(?:[A-Za-z_]\w*)?)\$.*?\$(?P=tag)\$)
|(?P<qid>\[[^\]]*\]|"(?:[^"]|"")*")
|(?P<num>(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)
|(?P<var>@@?[\w#$]+)
|(?P<id>[^\W\d][\w$#]*)
|(?P<op><>|!=|<=|>=|!<|!>|::|\|\||.)
""", re.X | re.S)


class Tok:
    __slots__ = ('k', 't', 'sp')

    def __init__(self, k, t, sp=True):
        self.k, self.t, self.sp = k, t, sp

    @property
    def l(self):  # lower-cased text of an identifier (quoted ones included), else the text itself
        if self.k == 'qid':
            return self.t[1:-1].lower()
        return self.t.lower() if self.k in ('id', 'var') else self.t

    def __repr__(self):
        return self.t


def tokenize(sql):
    out, sp = [], False
    for m in TOKEN_RE.finditer(sql):
        if m.lastgroup == 'ws':
            sp = True
        else:
            out.append(Tok(m.lastgroup, m.group(), sp))
            sp = False
    return out


def T(text):
    """Tokens for a snippet of SQL, after a space unless it starts with '(', ',', ')' or '.'."""
    ts = tokenize(text)
    if ts:
        ts[0].sp = text[0] not in '(,).'
    return ts


def render(ts):
    # T-SQL reads '5Where' as 5 and WHERE; PostgreSQL wants the space
    return ''.join((' ' if (t.sp or t.k == 'id' and ts[i - 1].k == 'num') and i and ts[i - 1].t != '('
                    and t.t not in ',)' else '') + t.t for i, t in enumerate(ts))


def close(ts, i):
    """Index of the ')' matching the '(' at ts[i] (or len(ts))."""
    d = 0
    for j in range(i, len(ts)):
        d += {'(': 1, ')': -1}.get(ts[j].t, 0)
        if d == 0:
            return j
    return len(ts)


def split_at(ts, pred):
    """Split ts at depth-0 tokens for which pred(token) holds; returns the lists between them."""
    parts, cur, d = [], [], 0
    for t in ts:
        if d == 0 and pred(t):
            parts.append(cur)
            cur = []
            continue
        d += {'(': 1, ')': -1}.get(t.t, 0)
        cur.append(t)
    return parts + [cur]


def find0(ts, words, start=0, end=None):
    """Index of the first depth-0 identifier in words at or after start, else None."""
    d = 0
    for j in range(start, len(ts) if end is None else end):
        t = ts[j]
        if t.t == '(':
            d += 1
        elif t.t == ')':
            d -= 1
            if d < 0:
                return None
        elif d == 0 and t.k == 'id' and t.l in words:
            return j
    return None


def is_call(ts, i, name):
    return i + 1 < len(ts) and ts[i].k == 'id' and ts[i].l == name and ts[i + 1].t == '('


# ---------------------------------------------------------------- types
def map_type(ts):
    """T-SQL type tokens (name [ (args) ]) -> PostgreSQL type tokens (after a space)."""
    if ts:
        ts = [Tok(ts[0].k, ts[0].t)] + ts[1:]
    if not ts or ts[0].k not in ('id', 'qid'):
        return ts
    n, args = ts[0].l, [t.l for t in ts[1:]]
    if n in ('varchar', 'nvarchar', 'varbinary') and 'max' in args:
        return T('bytea' if n == 'varbinary' else 'text')
    simple = {'datetime': 'timestamp', 'datetime2': 'timestamp', 'smalldatetime': 'timestamp',
              'datetimeoffset': 'timestamptz', 'ntext': 'text', 'bit': 'smallint', 'tinyint': 'smallint',
              'money': 'numeric(19,4)', 'smallmoney': 'numeric(10,4)', 'image': 'bytea', 'varbinary': 'bytea',
              'binary': 'bytea', 'uniqueidentifier': 'uuid', 'sysname': 'varchar(128)', 'sql_variant': 'text'}
    if n in simple:
        return T(simple[n])
    if n in ('nvarchar', 'nchar'):
        return T(n[1:]) + ts[1:]
    return [Tok('id', n)] + ts[1:]


def type_span(ts, i):
    """End (exclusive) of the type starting at ts[i]: the name and an optional (args)."""
    j = i + 1
    if j < len(ts) and ts[j].t == '(':
        j = close(ts, j) + 1
    return j


# ---------------------------------------------------------------- token-level rules
HINTS = {'nolock', 'rowlock', 'updlock', 'holdlock', 'readpast', 'tablock', 'tablockx', 'paglock',
         'readuncommitted', 'readcommitted', 'xlock', 'nowait'}
UNITS = {'dateadd', 'datediff', 'datediff_big', 'datepart', 'datename'}


def r_tokens(ts):
    """One-token rules: N'..', [name], @@IDENTITY, ISNULL, table hints, DATEADD units, REPEATABLE READ."""
    out, i = [], 0
    while i < len(ts):
        t = ts[i]
        if t.k == 'str' and t.t[0] in 'Nn':
            t.t = t.t[1:]
        elif t.k == 'str' and out and out[-1].t in ('=', '<>', '!=') and t.t.endswith(" '"):
            t.t = t.t[:-1].rstrip(' ') + "'"  # = 'x  ': T-SQL compares strings without trailing blanks
        elif t.k == 'qid' and t.t[0] == '[':
            t.t = '"' + t.t[1:-1].replace('"', '""').lower() + '"'
        elif t.l == 'as' and i + 1 < len(ts) and ts[i + 1].k == 'str' and ts[i + 1].t[-1] == "'":
            a = ts[i + 1].t.lstrip('Nn')[1:-1].replace("''", "'")  # AS 'alias' -> AS "alias"
            out += [t, Tok('qid', '"%s"' % a.replace('"', '""'))]
            i += 2
            continue
        elif t.k == 'var' and t.l == '@@identity':
            out += [Tok('id', 'lastval', t.sp), Tok('op', '(', False), Tok('op', ')', False)]
            i += 1
            continue
        elif is_call(ts, i, 'isnull'):
            e = close(ts, i + 1)
            args = split_at(ts[i + 2:e], lambda x: x.t == ',')
            if len(args) == 2 and [x.t for x in args[1]] == ["''"] and e + 2 < len(ts) and \
                    ts[e + 1].t in ('=', '<>', '!=', '<', '>', '<=', '>=') and (ts[e + 2].k == 'num' or ts[e + 2].t == '-'):
                # ISNULL(x, '') compared with a number: T-SQL turns '' into 0
                ts[e + 2].sp = True  # `!=-1` would read as the operator `!=-`
                ts[i:e + 1] = T("coalesce(nullif((") + args[0] + T(")::text, ''), '0')")
                continue
            t.t = 'coalesce'
            alt = split_at(ts[i + 2:close(ts, i + 1)], lambda x: x.t == ',')[-1]
            if len(alt) == 1 and alt[0].k == 'num':  # ISNULL takes x's type: a number literal goes in quoted
                alt[0].k, alt[0].t = 'str', "'%s'" % alt[0].t
        elif (t.t == '(' or t.l == 'with') and i + 2 < len(ts) and \
                (ts[i + 1].l in HINTS or (ts[i + 1].t == '(' and ts[i + 2].l in HINTS)):
            j = i + (t.t != '(')
            k = close(ts, j)
            if all(x.l in HINTS or x.t == ',' for x in ts[j + 1:k]):
                i = k + 1
                continue
        elif t.k == 'id' and t.l in UNITS and i + 3 < len(ts) and ts[i + 1].t == '(' \
                and ts[i + 2].k == 'id' and ts[i + 3].t == ',':
            out += [t, ts[i + 1], Tok('str', "'%s'" % ts[i + 2].l, False)]
            i += 3
            continue
        elif t.l == 'isolation' and [x.l for x in ts[i + 1:i + 4]] in (['level', 'repeatable', 'read'],
                                                                        ['level', 'serializable']):
            n = 4 if ts[i + 2].l == 'repeatable' else 3
            out += T('isolation level read committed')
            i += n
            continue
        out.append(t)
        i += 1
    return out


SET_OPS = {'union', 'except', 'intersect'}


def r_top(ts):
    """SELECT [DISTINCT] TOP n / TOP (n) -> LIMIT n at the end of that SELECT (its subquery or statement)."""
    i = 0
    while i < len(ts):
        if ts[i].l == 'select':
            j = i + 1 + (i + 1 < len(ts) and ts[i + 1].l in ('distinct', 'all'))
            if j < len(ts) and ts[j].l == 'top':
                if ts[j + 1].t == '(':
                    e = close(ts, j + 1)
                    n = ts[j + 2:e]
                else:
                    e, n = j + 1, [ts[j + 1]]
                e += 1
                while e < len(ts) and ts[e].l in ('percent', 'with', 'ties'):
                    e += 1
                del ts[j:e]
                d, k = 0, i
                while k < len(ts) and d >= 0 and not (d == 0 and ts[k].l in SET_OPS):
                    d += {'(': 1, ')': -1}.get(ts[k].t, 0)
                    k += 1
                k -= d < 0
                ts[k:k] = T('LIMIT') + T('(') + n + [Tok('op', ')', False)]
                e = k + len(n) + 3
                if (e < len(ts) and ts[e].l in SET_OPS) or (i and ts[i - 1].l in SET_OPS | {'all'}):
                    ts.insert(e, Tok('op', ')', False))  # a UNION branch keeps its own LIMIT
                    ts.insert(i, Tok('op', '(', ts[i].sp))
                    i += 1
        i += 1
    return ts


CHAR_TYPES = {'varchar', 'nvarchar', 'char', 'nchar'}


def r_convert_cast(ts):
    """CONVERT(type, x[, style]) -> CAST(tsql_fmt(x, style) AS type); type names inside CAST(.. AS type)."""
    i = 0
    while i < len(ts):
        if is_call(ts, i, 'convert'):
            e = close(ts, i + 1)
            args = split_at(ts[i + 2:e], lambda t: t.t == ',')
            typ, x = args[0], args[1]
            if typ and typ[0].l in CHAR_TYPES:
                if len(typ) == 1:
                    typ = typ + T('(30)')
                x = T('tsql_fmt(') + x + T(',') + (args[2] if len(args) > 2 else T('0')) + T(')')
            ts[i:e + 1] = T('CAST(') + x + T('AS') + map_type(typ) + T(')')
        elif is_call(ts, i, 'cast'):
            e = close(ts, i + 1)
            d, a = 0, None
            for k in range(i + 2, e):
                d += {'(': 1, ')': -1}.get(ts[k].t, 0)
                if d == 0 and ts[k].l == 'as':
                    a = k
            if a is not None:
                ts[a + 1:e] = map_type(ts[a + 1:e])
        i += 1
    return ts


TEXT_CALLS = {'substring', 'left', 'right', 'ltrim', 'rtrim', 'upper', 'lower', 'replace'}


def r_case_types(ts):
    """CASE whose results mix text calls (substring(..)) and numbers: T-SQL turns the text into the number."""
    i = 0
    while i < len(ts):
        if ts[i].l == 'case':
            spans, start, d, c = [], None, 0, 0
            for j in range(i + 1, len(ts)):
                d += {'(': 1, ')': -1}.get(ts[j].t, 0)
                w = ts[j].l if d == 0 and ts[j].k == 'id' else None
                if w == 'case' or (w == 'end' and c):
                    c += 1 if w == 'case' else -1
                elif c == 0 and w in ('when', 'then', 'else', 'end'):
                    if start is not None:
                        spans.append((start, j))
                    start = j + 1 if w in ('then', 'else') else None
                    if w == 'end':
                        break
            kinds = []
            for a, b in spans:
                while b - a > 1 and ts[a].t == '(' and close(ts, a) == b - 1:
                    a, b = a + 1, b - 1
                x = ts[a:b]
                text = len(x) > 1 and x[0].l in TEXT_CALLS and x[1].t == '(' and close(x, 1) == len(x) - 1
                num = len(split_at(x, lambda t: t.t in ('*', '/', '%'))) > 1 or (len(x) == 1 and x[0].k == 'num')
                kinds.append('text' if text else 'num' if num else '')
            if 'text' in kinds and 'num' in kinds:
                for (a, b), k in reversed(list(zip(spans, kinds))):
                    if k == 'text':
                        ts[a:b] = T('cast(') + ts[a:b] + T('as numeric)')
        i += 1
    return ts


def r_xmlpath(ts):
    """(SELECT x + ',' FROM .. FOR XML PATH('')) -> (SELECT string_agg((x)::text, '') FROM ..);
    standing alone it returns no row when no row matches, as SQL Server does."""
    i = 0
    while i < len(ts):
        if [t.l for t in ts[i:i + 6]] == ['for', 'xml', 'path', '(', "''", ')']:
            d, s = 0, i - 1
            while s >= 0:
                d += {')': 1, '(': -1}.get(ts[s].t, 0)
                if d < 0:
                    break
                s -= 1
            s += 1  # the SELECT
            f = find0(ts, {'from'}, s + 1)
            o = find0(ts, {'order'}, f or s, i)
            order = ts[o:i] if o is not None else []
            end = o if o is not None else i
            dist = T('DISTINCT') if ts[s + 1].l == 'distinct' else []
            body = ts[s + 1 + len(dist):f] if f else ts[s + 1 + len(dist):end]
            agg = T('string_agg(') + dist + T('(') + body + T(')::text') + T(",''") + order + T(')')
            rest = ts[f:end] if f else []
            if not any(t.l in ('group', 'having') for t in rest):
                rest = rest + T('HAVING count(*) > 0')  # no rows in, no row out (NULL as a subquery)
            ts[s:i + 6] = [ts[s]] + agg + rest
        i += 1
    return ts


JOIN_WORDS = {'inner', 'left', 'right', 'full', 'cross', 'join', 'outer'}


def from_items(ts):
    """Split a FROM list into items: {'join': tokens, 'body': tokens, 'on': tokens}."""
    items, cur, d, k = [], None, 0, 0
    while k < len(ts):
        t = ts[k]
        if d == 0 and (t.t == ',' or t.l in JOIN_WORDS):
            j = k
            while j < len(ts) and (ts[j].l in JOIN_WORDS or ts[j].t == ','):
                j += 1
            cur = {'join': ts[k:j], 'body': [], 'on': None}
            items.append(cur)
            k = j
            continue
        if cur is None:
            cur = {'join': [], 'body': [], 'on': None}
            items.append(cur)
        d += {'(': 1, ')': -1}.get(t.t, 0)
        if d == 0 and t.l == 'on' and cur['on'] is None:
            cur['on'] = []
        elif cur['on'] is not None:
            cur['on'].append(t)
        else:
            cur['body'].append(t)
        k += 1
    return items


def item_names(body):
    """(table tokens, alias) of a FROM item body such as `dbo.t a`, `t as a`, `t`."""
    if len(body) > 1 and body[-1].k in ('id', 'qid') and body[-2].t != '.':
        name = body[:-1]
        return (name[:-1] if name[-1].l == 'as' else name), body[-1]
    return body, None


def r_update_from(ts):
    """UPDATE a SET .. FROM t a JOIN u ON c WHERE w -> UPDATE t a SET .. FROM u WHERE c AND (w);
    DELETE [FROM] a FROM t a, u WHERE .. -> DELETE FROM t a USING u WHERE ..."""
    head = ts[0].l
    if head == 'update':
        s = find0(ts, {'set'})
        if s is None:
            return ts
        target, f = ts[1:s], find0(ts, {'from'}, s)
        e = find0(ts, {'from', 'where'}, s) or len(ts)
        sets = split_at(ts[s + 1:e], lambda t: t.t == ',')
        for it in sets:
            if len(it) > 4 and it[1].t == '.' and (it[3].t == '=' or it[4].t == '='):
                del it[:2]  # SET a.col = .. -> SET col = ..
                it[0].sp = True
            if len(it) > 3 and it[1].t in '+-*/' and it[2].t == '=':  # col += x -> col = col + (x)
                it[1:] = T('=') + [Tok(it[0].k, it[0].t)] + [it[1]] + T('(') + it[3:] + T(')')
        setl = sets[0]
        for it in sets[1:]:
            setl += T(',') + it
        pre = ts[:1] + target + ts[s:s + 1] + setl
    elif head == 'delete':
        k = 1 + (len(ts) > 1 and ts[1].l == 'from')
        f = find0(ts, {'from'}, k)
        if f is None:
            return ts
        target, pre = ts[k:f], None
    else:
        return ts
    if f is None:
        return pre + ts[e:] if pre else ts
    w = find0(ts, {'where'}, f + 1)
    items, where = from_items(ts[f + 1:w]), (ts[w + 1:] if w is not None else [])
    x = target[-1].l
    hit = [it for it in items if (item_names(it['body'])[1] or Tok('id', '')).l == x] or \
          [it for it in items if item_names(it['body'])[0][-1].l == x and len(item_names(it['body'])[0]) in (1, 3)]
    if not hit:
        return pre + ts[f:] if pre else ts
    tgt = hit[0]
    name, alias = item_names(tgt['body'])
    conds, rest = ([tgt['on']] if tgt['on'] else []), []
    if any(it['join'] and it['join'][0].l in ('left', 'right', 'full') for it in items):
        # an outer join: keep the FROM list whole and tie its copy of the target to the row updated
        ref = Tok(alias.k, alias.t) if alias else Tok(name[-1].k, name[-1].t)
        named = name + T('AS __t')
        rest, conds = ts[f + 1:w], [[ref] + T('.ctid = __t.ctid')] + ([where] if where else [])
        where, items = None, []
    else:
        named = name + ([alias] if alias else [])
    for it in items:  # inner joins only here: each becomes a FROM item, its ON a WHERE condition
        if it is not tgt:
            rest += (T(',') if rest else []) + it['body']
            conds += [it['on']] if it['on'] else []
    if where:
        conds.append(where)
    if head == 'update':
        out = T('UPDATE') + named + pre[1 + len(target):]
        out += (T('FROM') + rest if rest else [])
    else:
        out = T('DELETE FROM') + named + (T('USING') + rest if rest else [])
    for n, c in enumerate(conds):
        out += T('WHERE (' if n == 0 else 'AND (') + c + T(')')
    return out


def r_create_table(ts):
    """T-SQL column types, IDENTITY, CLUSTERED, ON [PRIMARY] in CREATE TABLE / ALTER TABLE .. ADD."""
    words = [t.l for t in ts[:3]]
    if words[:2] == ['create', 'table']:
        p = next(i for i, t in enumerate(ts) if t.t == '(')
        e = close(ts, p)
        tail = ts[e + 1:] if e + 1 < len(ts) and ts[e + 1].l not in ('on', 'textimage_on') else []
        out = ts[:p + 1]
        for n, d in enumerate(split_at(ts[p + 1:e], lambda t: t.t == ',')):
            out += (T(',') if n else []) + col_def(d)
        return out + T(')') + tail
    if words[:2] == ['alter', 'table'] and len(ts) > 4:
        a = find0(ts, {'add', 'alter'}, 3)
        if a is None:
            return ts
        if ts[a].l == 'alter' and ts[a + 1].l == 'column':  # ALTER COLUMN c type -> ALTER COLUMN c TYPE type
            e = type_span(ts, a + 3)
            return ts[:a + 3] + T('TYPE') + map_type(ts[a + 3:e])
        if ts[a].l == 'add' and ts[a + 1].l == 'default':  # ADD DEFAULT x FOR c -> ALTER COLUMN c SET DEFAULT x
            f = find0(ts, {'for'}, a)
            return ts[:a] + T('ALTER COLUMN') + ts[f + 1:f + 2] + T('SET DEFAULT') + ts[a + 2:f]
        if ts[a].l == 'add' and ts[a + 1].l not in ('constraint', 'primary', 'unique', 'foreign', 'check'):
            out = ts[:a]
            for n, d in enumerate(split_at(ts[a + 1:], lambda t: t.t == ',')):
                d[0].sp = True  # 'add a int,b int': b follows ADD after a space
                out += T(', ADD' if n else 'ADD') + col_def(d)
            return out
    return ts


def col_def(d):
    d = [t for t in d if t.l not in ('clustered', 'nonclustered', 'rowguidcol')]
    if not d or d[0].l in ('constraint', 'primary', 'unique', 'foreign', 'check', 'index'):
        return [t for t in d if t.l not in ('asc', 'desc')]
    d[0].sp = True
    e = type_span(d, 1)
    out, i = d[:1] + map_type(d[1:e]), e
    while i < len(d):
        if d[i].l == 'identity':  # a serial: psqlODBC turns SELECT @@IDENTITY into currval of its sequence
            out[1:] = T('bigserial' if out[1].l == 'bigint' else 'serial')
            i = close(d, i + 1) + 1 if i + 1 < len(d) and d[i + 1].t == '(' else i + 1
            continue
        out.append(d[i])
        i += 1
    return out


def r_function(ts):
    """CREATE FUNCTION dbo.x(@p type, ..) RETURNS type AS BEGIN RETURN (expr) END -> a SQL function."""
    p = next(i for i, t in enumerate(ts) if t.t == '(')
    name = ts[2:p] if ts[1].l == 'function' else ts[4:p]  # CREATE [OR ALTER] FUNCTION
    if len(name) == 1:
        name = T('dbo.') + [Tok(name[0].k, name[0].t, False)]
    e = close(ts, p)
    params = [x for x in split_at(ts[p + 1:e], lambda t: t.t == ',') if x]
    pos = {x[0].l: '$%d' % (n + 1) for n, x in enumerate(params)}
    ptypes = [map_type(x[1 + (x[1].l == 'as'):type_span(x, 1 + (x[1].l == 'as'))]) for x in params]
    r = find0(ts, {'returns'}, e + 1)
    k = find0(ts, {'return'}, r + 2) if ts[r + 1].l == 'table' else None
    if k is not None and ts[(find0(ts, {'from'}, k + 2) or 1) - 1].t == '*':  # inline table function RETURNS TABLE AS RETURN (SELECT * FROM t ..) -> SETOF t
        body = [Tok('id', pos[t.l], t.sp) if t.k == 'var' and t.l in pos else t for t in ts[k + 2:close(ts, k + 1)]]
        f = find0(body, {'from'}) + 1
        tbl = body[f:f + 3] if body[f + 1].t == '.' else body[f:f + 1]
        sig = sum([(T(',') if n else []) + pt for n, pt in enumerate(ptypes)], [])
        return T('CREATE OR REPLACE FUNCTION') + name + T('(') + sig + T(') RETURNS SETOF') + tbl + \
            T('LANGUAGE sql AS $tsqlfn$') + rewrite_stmt(body) + T('$tsqlfn$')
    if ts[r + 1].k == 'var' and ts[r + 2].l == 'table':  # RETURNS @t TABLE (cols) .. INSERT INTO @t <select> RETURN
        ce = close(ts, r + 3)
        cols = []
        for n, c in enumerate(split_at(ts[r + 4:ce], lambda t: t.t == ',')):
            cols += (T(',') if n else []) + col_def(c)
        i0 = next(i for i in range(ce, len(ts)) if ts[i].k == 'var' and ts[i].l == ts[r + 1].l) + 1
        body = [Tok('id', pos[t.l], t.sp) if t.k == 'var' and t.l in pos else t for t in ts[i0:find0(ts, {'return'}, i0)]]
        sig = []
        for n, pt in enumerate(ptypes):
            sig += (T(',') if n else []) + pt
        return T('CREATE OR REPLACE FUNCTION') + name + T('(') + sig + T(') RETURNS TABLE (') + cols + \
            T(') LANGUAGE sql AS $tsqlfn$') + rewrite_stmt(body) + T('$tsqlfn$')
    rt_end = type_span(ts, r + 1)
    rtype = map_type(ts[r + 1:rt_end])
    k = find0(ts, {'return'}, rt_end)
    body = ts[k + 1:]
    while body and body[-1].l in ('end', ';'):
        body = body[:-1]
    body = [Tok('id', pos[t.l], t.sp) if t.k == 'var' and t.l in pos else t for t in body]
    body = rewrite_stmt(body)
    head = 'LANGUAGE sql AS $tsqlfn$ SELECT'
    if ts[r + 1].l == 'table':  # inline table function: RETURNS TABLE AS RETURN (SELECT x AS a, ..)
        body = body[1:-1] if body[0].t == '(' else body
        items = split_at(body[1:find0(body, {'from'}, 1) or len(body)], lambda t: t.t == ',')
        rtype, head = T('TABLE(%s)' % ', '.join('%s text' % it[-1].t for it in items)), 'LANGUAGE sql AS $tsqlfn$'
    sig = []
    for n, pt in enumerate(ptypes):
        sig += (T(',') if n else []) + pt
    return T('CREATE OR REPLACE FUNCTION') + name + T('(') + sig + T(') RETURNS') + rtype + \
        T(head) + body + T('$tsqlfn$')


def r_insert_cols(ts):
    """INSERT INTO t (a.col, ..): T-SQL ignores a prefix on a name in the column list."""
    if [t.l for t in ts[:2]] == ['insert', 'into']:
        i = 2
        while i + 2 < len(ts) and ts[i + 1].t == '.':
            i += 2
        if i + 1 < len(ts) and ts[i + 1].t == '(':
            e = close(ts, i + 1)
            cols = [t for k, t in enumerate(ts[i + 2:e]) if t.t != '.' and ts[i + 3 + k].t != '.']
            ts[i + 2:e] = cols
    return ts


def r_exec(ts):
    """DECLARE @v .. EXEC dbo.p @a = x, @b = @v OUTPUT SELECT @v AS 'n' -> SELECT b AS "n" FROM dbo.p(a => x)."""
    e = find0(ts, {'exec', 'execute'})
    s = find0(ts, {'select'}, e) if e is not None else None
    if not ts or ts[0].l != 'declare' or s is None:
        return ts
    a = next(i for i in range(e + 1, s) if ts[i].k == 'var')
    args, outs = [], {}
    for part in split_at(ts[a:s], lambda t: t.t == ','):
        if part[-1].l in ('output', 'out'):
            outs[part[2].l] = part[0].t[1:]
        else:
            args += (T(',') if args else []) + [Tok('id', part[0].t[1:])] + T('=>') + part[2:]
    sel = [Tok('id', outs[t.l], t.sp) if t.k == 'var' and t.l in outs else t for t in ts[s:]]
    return sel + T('FROM') + ts[e + 1:a] + T('(') + args + T(')')


def r_procedure(ts):
    """CREATE PROCEDURE dbo.p @a type, @r type OUTPUT AS BEGIN SET @r = expr .. END -> a plpgsql function."""
    a = next(i for i, t in enumerate(ts) if t.k == 'var')
    b = find0(ts, {'as'}, a)
    sig = []
    for part in split_at(ts[a:b], lambda t: t.t == ','):
        out = part[-1].l in ('output', 'out')
        sig += (T(',') if sig else []) + (T('OUT') if out else []) + [Tok('id', part[0].t[1:])] + \
            map_type(part[1:type_span(part, 1)])
    body = []
    for st in split_at(ts[b + 2:len(ts) - (ts[-1].l == 'end')], lambda t: t.l == 'set')[1:]:
        body += [Tok('id', st[0].t[1:])] + T(':=') + rewrite_stmt(st[2:]) + T(';')
    body = [Tok('id', t.t[1:], t.sp) if t.k == 'var' else t for t in body]
    return T('CREATE OR REPLACE FUNCTION') + ts[2:a] + T('(') + sig + T(') LANGUAGE plpgsql AS $tsqlproc$') + \
        T('#variable_conflict use_column\nBEGIN') + body + T('END $tsqlproc$')


def rewrite_stmt(ts):
    """All statement-level rules, for one statement's tokens."""
    for rule in (r_xmlpath, r_top, r_convert_cast, r_case_types, r_insert_cols, r_update_from, r_create_table):
        ts = rule(ts)
    return ts


# ---------------------------------------------------------------- batches
STARTS = {'select', 'insert', 'update', 'delete', 'if', 'else', 'begin', 'end', 'declare', 'exec', 'execute',
          'set', 'create', 'alter', 'drop', 'truncate', 'commit', 'rollback', 'merge', 'print', 'while',
          'grant', 'save', 'use'}


def starts_new(cur, t, prev):
    """Does identifier t (at depth 0) begin a new statement after the tokens cur?"""
    head = cur[0].l
    if prev.l in ('union', 'all', 'except', 'intersect', 'on', 'for', 'table', 'view', 'function', 'index',
                  'then', 'not', 'procedure', 'trigger', 'schema', 'sequence', 'of', 'distinct'):
        return False
    if head in ('create', 'alter') and len(cur) > 1 and cur[1].l in ('view', 'function', 'procedure', 'proc',
                                                                      'trigger', 'or'):
        return False
    if head == 'merge' or (head in ('create', 'alter') and t.l in ('drop', 'set', 'alter', 'add')):
        return False
    if head in ('update', 'alter') and t.l == 'set':
        return False
    if head in ('insert', 'with') and t.l == 'select':
        return any(x.l in ('select', 'values') for x in cur)  # not the INSERT's own source query
    if head in ('begin', 'commit', 'rollback') and len(cur) == 1 and t.l in ('tran', 'transaction', 'work'):
        return False
    return True


def split_batch(ts):
    """Split a T-SQL batch into statements (at ';' and where a statement keyword starts a new one)."""
    stmts, cur, d, case = [], [], 0, 0
    for t in ts:
        if d == 0 and t.t == ';':
            if len(cur) == 1 and cur[0].l == 'begin':  # 'BEGIN;' (as psqlODBC sends it) is no block
                cur.append(Tok('id', 'transaction'))
            if cur:
                stmts.append(cur)
            cur = []
            continue
        if d == 0 and case == 0 and cur and t.k == 'id' and t.l in STARTS and starts_new(cur, t, cur[-1]):
            stmts.append(cur)
            cur = []
        if t.t in '()':
            d += 1 if t.t == '(' else -1
        elif t.l == 'case':
            case += 1
        elif t.l == 'end' and case:
            case -= 1
        cur.append(t)
    return stmts + ([cur] if cur else [])


def take(stmts, i):
    """One T-SQL statement or BEGIN..END block from stmts[i:]: (list of statements, next index)."""
    if stmts[i][0].l == 'begin' and len(stmts[i]) == 1:
        body, i = [], i + 1
        while i < len(stmts) and stmts[i][0].l != 'end':
            part, i = take(stmts, i)
            body += part
        return body, i + 1
    if stmts[i][0].l == 'if':
        cond, (then, i) = stmts[i][1:], take(stmts, i + 1)
        other = None
        if i < len(stmts) and stmts[i][0].l == 'else':
            other, i = take(stmts, i + 1)
        return [('if', cond, then, other)], i
    return [stmts[i]], i + 1


DROP_SET = {'nocount', 'ansi_nulls', 'quoted_identifier', 'ansi_warnings', 'arithabort', 'xact_abort',
            'ansi_padding', 'concat_null_yields_null', 'dateformat', 'language', 'rowcount'}


def render_stmt(st, plpgsql=False):
    """One statement (token list or ('if', ..)) as PostgreSQL text, or '' when it has none."""
    if isinstance(st, tuple):
        _, cond, then, other = st
        body = 'IF %s THEN %s' % (render(rewrite_stmt(cond)), ' '.join(render_stmt(s, True) for s in then))
        if other:
            body += ' ELSE ' + ' '.join(render_stmt(s, True) for s in other)
        body += ' END IF;'
        return body if plpgsql else 'DO $tsql$ BEGIN %s END $tsql$' % body
    words = [t.l for t in st[:2]] + ['', '']
    if words[0] == 'set' and words[1] in DROP_SET:
        return ''
    if words[0] == 'set' and words[1] == 'lock_timeout':  # SET LOCK_TIMEOUT ms (-1: wait for ever)
        v = render(st[2:]).replace(' ', '')
        return 'SET lock_timeout = %s' % ('0' if v == '-1' else v) + (';' if plpgsql else '')
    if words[0] in ('begin', 'commit', 'rollback') and words[1] in ('tran', 'transaction', 'work', '') and \
            (len(st) <= 2 or words[0] != 'begin'):  # BEGIN TRAN, COMMIT TRAN name
        sql = words[0].upper()
    elif words[0] in ('create', 'alter') and 'function' in (st[1].l, st[3].l if len(st) > 3 else ''):
        sql = render(r_function(st))
    elif words[0] in ('create', 'alter') and words[1] in ('procedure', 'proc'):
        sql = render(r_procedure(st))
    else:
        sql = render(rewrite_stmt(st))
    return sql + ';' if plpgsql else sql


def translate(sql):
    """T-SQL (batches split at GO lines) -> PostgreSQL text (';'-separated statements)."""
    out = []
    for batch in re.split(r'(?im)^[ \t]*go[ \t]*$', sql):
        stmts, i = split_batch(r_exec(r_tokens(tokenize(batch)))), 0
        while i < len(stmts):
            part, i = take(stmts, i)
            out += [s for s in (render_stmt(x) for x in part) if s]
    return ';\n'.join(out)


# ---------------------------------------------------------------- column names' letter case
SCHEMA_CASE = {}


def learn_schema(sql):
    """Record the spelling of the names in CREATE TABLE / ALTER TABLE statements."""
    for st in split_batch(tokenize(sql)):
        if len(st) > 1 and st[0].l in ('create', 'alter') and st[1].l == 'table':
            for t in st:
                if t.k in ('id', 'qid') and t.l != t.t.strip('[]"'):
                    SCHEMA_CASE.setdefault(t.l, t.t.strip('[]"'))


SELECT_WORDS = {'select', 'distinct', 'all', 'top'}


def query_case(ts):
    """lower -> spelling for the names in the select lists of a query (an alias after AS wins)."""
    names, aliases, depth, sel = {}, {}, 0, []
    for i, t in enumerate(ts):
        if t.t == '(':
            depth += 1
        elif t.t == ')':
            depth -= 1
            while sel and sel[-1] > depth:
                sel.pop()
        elif t.l == 'select':
            sel.append(depth)
        elif sel and sel[-1] == depth and t.l in ('from', 'into', 'where', 'union', 'group', 'order', 'having'):
            sel.pop()
        elif sel and t.k in ('id', 'qid'):
            name, nxt = t.t.strip('[]"'), (ts[i + 1] if i + 1 < len(ts) else Tok('op', ','))
            alias = ts[i - 1].l == 'as' or (sel[-1] == depth and (nxt.t == ',' or nxt.l == 'from')
                                            and ts[i - 1].t not in (',', '.') and ts[i - 1].l not in SELECT_WORDS)
            (aliases if alias else names).setdefault(name.lower(), name)
    names.update(aliases)
    return names


def fix_row_description(body, names):
    n = struct.unpack('!h', body[:2])[0]
    out, p = [body[:2]], 2
    for _ in range(n):
        e = body.index(b'\0', p)
        name = body[p:e].decode('utf-8', 'replace')
        new = names.get(name.lower()) or SCHEMA_CASE.get(name.lower()) or name
        if new.lower() != name.lower():
            new = name
        out += [new.encode('utf-8'), body[e:e + 19]]
        p = e + 19
    return b''.join(out)


# ---------------------------------------------------------------- wire protocol
def log(conn_id, *parts):
    if LOG:
        with LOG_LOCK, open(LOG, 'a', encoding='utf-8') as f:
            f.write('-- [%s]\n%s\n' % (conn_id, '\n'.join(parts)))


def recv_exact(sock, n):
    buf = bytearray()
    while len(buf) < n:
        chunk = sock.recv(n - len(buf))
        if not chunk:
            raise ConnectionError('closed')
        buf += chunk
    return bytes(buf)


# psqlODBC itself replaces "@@IDENTITY" and the character after it with NULL or currval('seq'::regclass)
ODBC_IDENTITY = re.compile(r"(?i)\bselect\s+(?:NULL|currval\('[^']*'::regclass\))(?=as\s|\s*(?:;|$))")
# psqlODBC's own look-up of the table of an INSERT before "@@IDENTITY" quotes the name as the INSERT spelled it
ODBC_REGCLASS = re.compile(r"""(?<=')"([^"']+)"(?='::regclass)""")


def rewrite_query(sql, conn):
    """Rewrite one Query message's text; remember the column-name spellings for its RowDescriptions."""
    sql = ODBC_REGCLASS.sub(lambda m: m.group(1).lower(), sql)
    try:
        ts = tokenize(sql)
        conn.names = query_case(ts)
        if any(t.l == 'table' for t in ts[:3]):
            learn_schema(sql)
        new = translate(ODBC_IDENTITY.sub('select lastval() ', sql))
    except Exception as e:  # a statement no rule understands goes to PostgreSQL as it came
        new = sql
        log(conn.id, 'rewrite failed: %r' % e)
    if new != sql:
        log(conn.id, sql, '=>', new)
    else:
        log(conn.id, sql)
    return new


class Conn:
    count = 0

    def __init__(self, client):
        Conn.count += 1
        self.id, self.client, self.names = Conn.count, client, {}

    def run(self):
        c = self.client
        try:
            while True:
                n, code = struct.unpack('!ii', recv_exact(c, 8))
                rest = recv_exact(c, n - 8)
                if code in (80877103, 80877104):  # SSLRequest / GSSENCRequest: no
                    c.sendall(b'N')
                    continue
                break
            self.server = socket.create_connection((os.environ.get('PGHOST', '127.0.0.1'),
                                                    int(os.environ.get('PGPORT', '5432'))))
            self.server.sendall(struct.pack('!ii', n, code) + rest)
            if code == 80877102:  # CancelRequest
                return
            threading.Thread(target=self.server_to_client, daemon=True).start()
            self.client_to_server()
        except (ConnectionError, OSError):
            pass
        finally:
            for s in (c, getattr(self, 'server', None)):
                try:
                    s and s.close()
                except OSError:
                    pass

    def client_to_server(self):
        while True:
            head = recv_exact(self.client, 5)
            typ, n = head[:1], struct.unpack('!i', head[1:])[0]
            body = recv_exact(self.client, n - 4)
            if typ in (b'Q', b'P'):  # a simple Query, or the Parse of an extended-protocol one
                a = 0 if typ == b'Q' else body.index(b'\0') + 1
                b = body.index(b'\0', a)
                sql = rewrite_query(body[a:b].decode('utf-8', 'surrogateescape'), self)
                body = body[:a] + sql.encode('utf-8', 'surrogateescape') + body[b:]
            self.server.sendall(typ + struct.pack('!i', len(body) + 4) + body)
            if typ == b'X':
                return

    def server_to_client(self):
        buf = b''
        try:
            while True:
                chunk = self.server.recv(65536)
                if not chunk:
                    break
                buf += chunk
                out, p = [], 0
                while len(buf) - p >= 5:
                    n = struct.unpack('!i', buf[p + 1:p + 5])[0]
                    if len(buf) - p < n + 1:
                        break
                    typ, body = buf[p:p + 1], buf[p + 5:p + 1 + n]
                    if typ == b'T':
                        body = fix_row_description(body, self.names)
                    elif typ == b'E' and LOG:
                        log(self.id, 'ERROR: ' + body.decode('utf-8', 'replace').replace('\0', ' '))
                    out.append(typ + struct.pack('!i', len(body) + 4) + body)
                    p += n + 1
                buf = buf[p:]
                if out:
                    self.client.sendall(b''.join(out))
        except (ConnectionError, OSError):
            pass
        finally:
            try:
                self.client.shutdown(socket.SHUT_RDWR)
            except OSError:
                pass


def load_schema_case():
    for path in SCHEMA_FILES:
        if os.path.exists(path):
            with open(path, encoding='utf-8') as f:
                learn_schema(f.read())


def main():
    global LOG
    args = sys.argv[1:]
    if args[:1] == ['--log']:
        LOG, args = args[1], args[2:]
    if args[:1] == ['--translate']:
        with open(args[1], encoding='utf-8-sig') as f:
            print(translate(f.read()) + ';')
        return
    load_schema_case()
    port = int(args[0]) if args else int(os.environ.get('TSQL_PROXY_PORT', '1433'))
    srv = socket.socket()
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(('127.0.0.1', port))
    srv.listen(64)
    print('tsql proxy on 127.0.0.1:%d -> %s:%s' % (port, os.environ.get('PGHOST', '127.0.0.1'),
                                                    os.environ.get('PGPORT', '5432')), flush=True)
    while True:
        client, _ = srv.accept()
        threading.Thread(target=Conn(client).run, daemon=True).start()


if __name__ == '__main__':
    main()
