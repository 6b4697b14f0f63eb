from conftest import connect


def test_greets_and_decrypts_long_and_short_messages(gamelog):
    link = connect(9311)
    assert link.recv() == (0x0801, b'')
    link.send(0x0C0D, bytes(300))
    link.send(0x080D)
    gamelog.expect('NC_USER_WILLLOGIN_REQ from a TCP')
    gamelog.expect('NC_MISC_GAMETIME_REQ from a TCP')
